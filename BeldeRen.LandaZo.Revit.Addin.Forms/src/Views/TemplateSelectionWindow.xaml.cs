using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// Template Selection Window Code-Behind
    /// </summary>
    public partial class TemplateSelectionWindow : Window
    {
        /// <summary>
        /// Constructor with ViewModel
        /// </summary>
        /// <param name="viewModel">The view model</param>
        public TemplateSelectionWindow(TemplateSelectionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // Subscribe to close request
            viewModel.RequestClose += OnRequestClose;
        }

        /// <summary>
        /// Handle close request from ViewModel
        /// </summary>
        private void OnRequestClose(bool confirmed)
        {
            // Setting DialogResult also closes the window, but only when it was opened with
            // ShowDialog; on a modeless window this line throws.
            DialogResult = confirmed;
            Close();
        }

        /// <summary>
        /// Allow dragging the window by clicking on it
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, so it must be called from this
            // handler.
            DragMove();
        }

        /// <summary>
        /// Called when the window handle is available
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }
    }
}
