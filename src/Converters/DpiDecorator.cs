/*
 * Cancels display DPI scaling for its child by applying the inverse of the device transform as a
 * layout transform once the element has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            Loaded += (s, e) =>
            {
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                // At 150% scaling M11 is 1.5, so the child is scaled by about 0.667.
                ScaleTransform dpiTransform = new ScaleTransform(1.0 / m.M11, 1.0 / m.M22);

                if (dpiTransform.CanFreeze)
                {
                    dpiTransform.Freeze();
                }

                LayoutTransform = dpiTransform;
            };
        }
    }
}
