using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the value of a backing field and notifies any listeners if a change is made.
        /// </summary>
        /// <typeparam name="T">The type of the backing field.</typeparam>
        /// <param name="field">The backing field (passed as a reference).</param>
        /// <param name="newValue">The new value to set for the backing field.</param>
        /// <param name="action">Optional method to execute after the value has been changed.</param>
        /// <param name="propertyName">Optional, The property name to raise the property changed event for.</param>
        /// <returns>Returns true if the value changed.</returns>
        public bool SetProperty<T>(ref T field, T newValue, Action action = null, [CallerMemberName] string propertyName = null)
        {
            // Uses the default comparer, so reference types compare by their own Equals and an
            // unchanged value raises no event.
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                if (action != null)
                {
                    // The action runs before listeners are notified, so it can update dependent
                    // state they will read.
                    action();
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A null array is ignored; an empty one raises nothing.
        /// </summary>
        public void OnPropertyChanged(params string[] propertyNames)
        {
            if(propertyNames != null)
            {
                foreach(string propertyName in propertyNames)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
