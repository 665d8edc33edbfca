/*
 * Cancels system DPI scaling for its content. Once the control is loaded, it applies the inverse
 * of the device transform as its layout transform, so at 150% scaling (M11 = 1.5) the content is
 * scaled by 1/1.5 ≈ 0.667.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.Decorators
{
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            Loaded += (s, e) =>
                {
                    // ReSharper disable once NotNullMemberIsNotInitialized
                    var m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                    var dpiTransform = new ScaleTransform(1.0 / m.M11, 1.0 / m.M22);
                    if (dpiTransform.CanFreeze)
                        dpiTransform.Freeze();
                    LayoutTransform = dpiTransform;
                };
        }
    }
}
