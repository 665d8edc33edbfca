// Stand-in for the maker's Calrerel.Common.UI assembly (not available); written from its callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Calrerel.Common.UI
{
    /// <summary>A small window with a progress bar that the caller steps while it works.</summary>
    public class ProgressDialog : Window
    {
        readonly ProgressBar _progressBar;

        public ProgressDialog(string title, int maximum)
        {
            Title = title;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            _progressBar = new ProgressBar { Height = 20, Margin = new Thickness(10), Minimum = 0, Maximum = maximum };
            Content = _progressBar;
        }

        /// <summary>Steps the bar by one and lets the window repaint.</summary>
        public void Increment()
        {
            _progressBar.Value = Math.Min(_progressBar.Value + 1, _progressBar.Maximum);
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        public void SetMaximum(int maximum)
        {
            _progressBar.Maximum = maximum;
        }

        public int Maximum()
        {
            return (int)_progressBar.Maximum;
        }
    }
}
