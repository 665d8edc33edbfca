/*
 * Holds name and details text for display and raises PropertyChanged so bound views refresh. Each
 * setter stores and notifies only when the new string differs, so assigning an equal value raises
 * nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class Information : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string _name { get; set; }
        private string _details { get; set; }
        /// <summary>
        /// CallerMemberName supplies the calling property's name, e.g. "Name" from the Name setter.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Details
        {
            get { return _details; }
            set
            {
                if (value != _details)
                {
                    _details = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
