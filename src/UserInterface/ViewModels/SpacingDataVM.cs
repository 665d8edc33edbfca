/*
 * One row of conduit spacing data for binding: a diameter and minimum horizontal and vertical
 * spacings, each with a formatted text form. The text forms are computed on each read. The spacing
 * setters announce both the number and its text so that bound text refreshes.
 */
using Calrerel.Stratus.Works.Revit.Helpers;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class SpacingDataVM : INotifyPropertyChanged
    {
        private double _DiameterDouble;
        public string DiameterString
        {
            // The diameter is formatted as stored, whereas the spacings below are divided by 12
            // first, so the two are held in different units.
            get { return ConduitRoutingHelper.FormatFeetInchFraction(DiameterDouble, 16); }
        }
        public double DiameterDouble
        {
            get { return _DiameterDouble; }
            set { _DiameterDouble = value; NotifyPropertyChanged("DiameterDouble"); }
        }

        public double _MinimumHorizontalSpacing;
        public string MinimumHorizontalSpacingString
        {
            // Example: a spacing of 18 is passed to the formatter as 1.5.
            get { return ConduitRoutingHelper.FormatFeetInchFraction(MinimumHorizontalSpacing /12.0, 16); }
        }
        public double MinimumHorizontalSpacing
        {
            get { return _MinimumHorizontalSpacing; }
            // The string property has no setter of its own, so announcing it here is what makes
            // bound text update.
            set { _MinimumHorizontalSpacing = value; NotifyPropertyChanged("MinimumHorizontalSpacing"); NotifyPropertyChanged("MinimumHorizontalSpacingString"); }
        }

        public string MinimumVerticalSpacingString
        {
            get { return ConduitRoutingHelper.FormatFeetInchFraction(MinimumVerticalSpacing / 12.0, 16); }
        }
        public double _MinimumVerticalSpacing;
        public double MinimumVerticalSpacing
        {
            get { return _MinimumVerticalSpacing; }
            set { _MinimumVerticalSpacing = value; NotifyPropertyChanged("MinimumVerticalSpacing"); NotifyPropertyChanged("MinimumVerticalSpacingString"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
