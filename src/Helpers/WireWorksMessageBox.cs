/*
 * A WPF dialog that shows a title, a message, and either a text block or a list of strings. It
 * offers either an OK button or Yes and No buttons. Each button handler stores its choice in
 * Result and closes the window, so callers read Result once the window has closed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Interaction logic for WireWorksMessageBox.xaml
    /// </summary>
    public partial class WireWorksMessageBox : Window
    {
        /// <summary>
        /// Stays at its default, MessageBoxResult.None, when the window is closed by anything other
        /// than one of the three buttons.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        public WireWorksMessageBox(string title, string message, string content,
                bool requestYesNoResponse, string requestMessage = null)
        {
            InitializeComponent();
            this.Title = title;
            messageBox_Message.Content = message;
            // Text content goes in the text box and the list control is hidden; Hidden, unlike
            // Collapsed, keeps the control's layout space.
            messageBox_TextBox.Visibility = System.Windows.Visibility.Visible;
            messageBox_ContentList.Visibility = System.Windows.Visibility.Hidden;

            if (requestYesNoResponse)
            {
                yesButton.Visibility = System.Windows.Visibility.Visible;
                noButton.Visibility = System.Windows.Visibility.Visible;
                okButton.Visibility = System.Windows.Visibility.Hidden;
                // The request prompt is only set in Yes/No mode; in OK mode the label keeps its
                // initial content.
                messageBox_requestMessage.Content = requestMessage;
            }
            else
            {
                yesButton.Visibility = System.Windows.Visibility.Hidden;
                noButton.Visibility = System.Windows.Visibility.Hidden;
                okButton.Visibility = System.Windows.Visibility.Visible;
            }
            messageBox_TextBox.Text = content;
        }

        /// <summary>
        /// Follows the same button rules as the string constructor, but binds the strings as the
        /// list control's items and hides the text box.
        /// </summary>
        public WireWorksMessageBox(string title, string message, List<string> content,
                bool requestYesNoResponse, string requestMessage = null)
        {
            InitializeComponent();
            this.Title = title;
            messageBox_Message.Content = message;
            messageBox_TextBox.Visibility = System.Windows.Visibility.Hidden;
            messageBox_ContentList.Visibility = System.Windows.Visibility.Visible;

            if (requestYesNoResponse)
            {
                yesButton.Visibility = System.Windows.Visibility.Visible;
                noButton.Visibility = System.Windows.Visibility.Visible;
                okButton.Visibility = System.Windows.Visibility.Hidden;
                messageBox_requestMessage.Content = requestMessage;
            }
            else
            {
                yesButton.Visibility = System.Windows.Visibility.Hidden;
                noButton.Visibility = System.Windows.Visibility.Hidden;
                okButton.Visibility = System.Windows.Visibility.Visible;
            }
            // The list is bound directly, so the control displays this same list instance.
            messageBox_ContentList.ItemsSource = content;
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            this.Close();
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            this.Close();
        }
    }
}
