/*
 * Lets subclasses raise PropertyChanged by passing the property name; nothing is raised without
 * subscribers.
 */
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
