/*
 * Profile picker bound to the application's shared SettingsViewModel, reached through
 * IProfileCollection for its commands. When the popup opens, the new-profile button is reset to
 * full opacity and Visible, and the name box is cleared. Clicking that button fades it out, hides
 * it and focuses the name box. Pressing Enter there runs the view model's new-profile command only
 * if the name validates. Rename and lost-focus events pass the sender's own DataContext to view
 * model commands. Several handlers uncheck ProfilesButton once an action is done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
  /// <summary>
  /// Interaction logic for ProfilesControl.xaml
  /// </summary>
  public partial class ProfilesControl : UserControl
  {
    /// <summary>
    /// The button handlers switch this between Visible and Hidden alongside the fade animations. It
    /// defaults to Visible.
    /// </summary>
    public static readonly DependencyProperty ButtonVisibilityProperty =
        DependencyProperty.Register("ButtonVisibility",
        typeof(Visibility),
        typeof(ProfilesControl),
        new PropertyMetadata(Visibility.Visible));

    private readonly DoubleAnimation _hideButton;
    private readonly DoubleAnimation _showButton;

    public Visibility ButtonVisibility
    {
      get => (Visibility)GetValue(ButtonVisibilityProperty);
      set => SetValue(ButtonVisibilityProperty, value);
    }

    /// <summary>
    /// ProfilesControl Constructor. Initializes component and assigns the DataContext.
    /// </summary>
    public ProfilesControl()
    {
      InitializeComponent();

      DataContext = WorksApplication.SettingsViewModel;

      // Fades opacity from 1 to 0 over 0.3 seconds. The default fill behavior holds the button at
      // 0 once the fade ends.
      _hideButton = new DoubleAnimation
      {
        From = 1,
        To = 0,
        Duration = TimeSpan.FromSeconds(0.3),
        AutoReverse = false
      };

      // Zero duration snaps opacity back to 1. Starting it on Opacity replaces the held fade-out,
      // which would otherwise keep the button invisible.
      _showButton = new DoubleAnimation
      {
        From = 0,
        To = 1,
        Duration = TimeSpan.FromSeconds(0),
        AutoReverse = false
      };

    }

    private void SelectedElementButtonClick(object sender, RoutedEventArgs e)
    {
      if (ProfilesPopup.IsOpen)
      {
        ProfilesButton.IsChecked = false;
      }
    }

    private void ProfilesPopup_Opened(object sender, EventArgs e)
    {
      CreateNewProfile_BTN?.BeginAnimation(OpacityProperty, _showButton);
      ButtonVisibility = Visibility.Visible;
      newProfile_TBox.Text = "";
    }

    void CreateNewProfile_BTN_Click(object sender, RoutedEventArgs e)
    {
      (sender as FrameworkElement)?.BeginAnimation(OpacityProperty, _hideButton);
      ButtonVisibility = Visibility.Hidden;
      newProfile_TBox.Focus();
    }

    void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      ProfilesButton.IsChecked = false;
    }

    void NewProfile_TBox_KeyDown(object sender, KeyEventArgs e)
    {
      // The checks short-circuit in order. If DataContext is not an IProfileCollection, or the
      // name fails validation, Enter does nothing and the popup stays as it is.
      if (e.Key == Key.Enter && DataContext is IProfileCollection vm && vm.TryValidateNewProfileName())
      {
        vm.NewProfileCommand.Execute(null);
        // Restores the opacity that CreateNewProfile_BTN_Click faded to 0. ButtonVisibility is
        // left as it is here.
        CreateNewProfile_BTN?.BeginAnimation(OpacityProperty, _showButton);
        ProfilesButton.IsChecked = false;
      }
    }

    void ProfilesPopup_Closed(object sender, EventArgs e)
    {
      // Reset on every close, so a popup dismissed part-way through creating a profile shows the
      // button again next time.
      CreateNewProfile_BTN?.BeginAnimation(OpacityProperty, _showButton);
      ProfilesButton.IsChecked = false;
    }

    private void Rename_profile_KeyDown_1(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        // A non-TextBox sender gives null here. The command receives the text box's DataContext
        // rather than the control's.
        var textBox = sender as TextBox;
        (DataContext as IProfileCollection)?.ConfirmRenameProfileCommand.Execute(textBox.DataContext);
      }
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      if (sender is TextBox textBox)
      {
        SelectAllText(textBox);
      }
    }

    private void SelectAllText(TextBox textBox)
    {
      // Deferred at Input priority so SelectAll runs after the focus or mouse handling still
      // pending, which could otherwise replace the selection with a caret.
      textBox.Dispatcher.BeginInvoke(new Action(() =>
      {
        textBox.SelectAll();
      }), System.Windows.Threading.DispatcherPriority.Input);
    }

    private void Grid_LostFocus(object sender, RoutedEventArgs e)
    {
      // Passes the element's own DataContext, not the control's, to the lost-focus command.
      var frameworkElement = sender as FrameworkElement;
      (DataContext as IProfileCollection)?.ProfileLostFocusCommand.Execute(frameworkElement.DataContext);
    }

    private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The event fires both when the box is shown and when it is hidden. Only the visible case
      // takes focus and selects the text.
      if (sender is TextBox textBox && textBox.Visibility == Visibility.Visible)
      {
        textBox.Focus();
        SelectAllText(textBox);
      }
    }
  }
}
