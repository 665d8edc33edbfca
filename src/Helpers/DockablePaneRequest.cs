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
            DockablePaneRequestId settingsRequest = WorksApplication.SettingsViewModel.RevitDependentSettings.DockablePaneRequestId;
            if (settingsRequest != DockablePaneRequestId.None)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.DockablePaneRequestId = DockablePaneRequestId.None;
                Interlocked.Exchange(ref m_request, 0);
                return settingsRequest;
            }
            // Reading the local field resets it to 0 atomically, so each request is taken only
            // once. The settings value is set back to None above when it is taken.
            return (DockablePaneRequestId)Interlocked.Exchange(ref m_request, 0);
        }

        public void Make(DockablePaneRequestId request)
        {
            WorksApplication.SettingsViewModel.RevitDependentSettings.DockablePaneRequestId = request;
            // Writes both stores; Take returns this request once and clears both.
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
