using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// BOM Report Window Code-Behind
    /// </summary>
    public partial class BomReportWindow : Window
    {
        /// <summary>
        /// Constructor with ViewModel
        /// </summary>
        /// <param name="viewModel">The view model</param>
        public BomReportWindow(BomReportViewModel viewModel)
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
            DialogResult = confirmed;
            Close();
        }

        /// <summary>
        /// Allow dragging the window by clicking on it
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
