// Stand-in for the maker's Calrerel.Electrical.WPF.Styles assembly (not available); written from its callers.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Calrerel.Electrical.WPF.Styles.MVVM
{
    public class RelayCommand : ICommand
    {
        readonly Action _execute;

        public RelayCommand(Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }

    /// <summary>A view model over a model object.</summary>
    public abstract class Wrapper<T> : INotifyPropertyChanged
    {
        public abstract T Model { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
