/*
 * Chooses the picture shown for a pull segment type: the elbow image for Elbow and the straight
 * image otherwise. Both images are loaded from the application's images folder on first use and
 * shared by every instance.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    class TypeImageConverter : IValueConverter
    {
        private static BitmapImage _Elbow;
        private static BitmapImage _Straight;
        
        private static void LoadImages()
        {
            // Both images load together, so checking one tells whether both are ready.
            if (_Elbow == null)
            {
                _Elbow = new BitmapImage(new Uri(WorksApplication.ImagesPath + "Elbow.png"));
                _Straight = new BitmapImage(new Uri(WorksApplication.ImagesPath + "Straight.png"));
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LoadImages();
            string stringValue = System.Convert.ToString(value);

            if (stringValue == "Straight")
            {
                return _Straight;
            }
            else if (stringValue == "Elbow")
            {
                return _Elbow;
            }

            // Any other text also gets the straight image, as does a null value, which
            // Convert.ToString turns into an empty string.
            return _Straight;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
