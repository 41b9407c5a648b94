/*
 * Code-behind for a window bound to a caller-supplied RegistrationViewModel. It lets the user drag
 * the window with the left mouse button and opens hyperlinks outside the window, showing any error
 * in a message box.
 */
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    public partial class GetStartedWindow : Window
    {
        public GetStartedWindow(RegistrationViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel; // Asignar el ViewModel al DataContext
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only for the left button, which it needs to be pressed.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URI to the operating system shell, which opens it with
                // its default handler; the event is marked handled only after the launch succeeds.
                Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // On failure the event stays unhandled and the exception text is shown to the
                // user.
                MessageBox.Show($"Error opening link: {ex.Message}", "Error",
                              MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }



}
