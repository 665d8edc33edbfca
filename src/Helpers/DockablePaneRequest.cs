using System.Threading;
using Calrerel.Stratus.Works.Revit.Enums;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Holds one pending pane request. The shared settings value takes priority over the local
    /// field whenever it is not None.
    /// </summary>
    public class DockablePaneRequest
    {
        private int m_request;
        public DockablePaneRequestId Take()
        {
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.DockablePaneRequestId != DockablePaneRequestId.None)
            {
                return WorksApplication.SettingsViewModel.RevitDependentSettings.DockablePaneRequestId;
            }
            // Reading the local field resets it to 0 atomically, so each request is taken only
            // once. The settings value is not cleared here, though, so it keeps being returned.
            return (DockablePaneRequestId)Interlocked.Exchange(ref m_request, 0);
        }

        public void Make(DockablePaneRequestId request)
        {
            WorksApplication.SettingsViewModel.RevitDependentSettings.DockablePaneRequestId = request;
            // Writes both stores, which keeps Take returning this request until the settings value
            // is set back to None.
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
