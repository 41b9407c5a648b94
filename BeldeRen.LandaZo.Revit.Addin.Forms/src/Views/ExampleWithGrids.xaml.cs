/*
 * Code-behind for a window that binds to a caller-supplied SampleWindowViewModel and fills the
 * combo box CmbBox with four fixed options. It also exposes a ProjectName value and moves the
 * window when the user drags a border.
 */
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// Interaction logic for ExampleWithGrids.xaml
    /// </summary>
    public partial class ExampleWithGrids : Window
    {

        private SampleWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Public field behind ProjectName, starting at "Addin Name"; code can change it directly
        /// or through the property.
        /// </summary>
        public string projectName = "Addin Name";
        public ExampleWithGrids(SampleWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            _mainWindowViewModel = mainWindowViewModel;
            this.DataContext = _mainWindowViewModel;

            var items = new List<string> { "Opción 1", "Opción 2", "Opción 3","Opción 4"};
            // The items are assigned to the control, not to the shared view model.
            CmbBox.ItemsSource = items;
        }

        /// <summary>
        /// Raises no change notification, so a binding does not see later changes.
        /// </summary>
        public string ProjectName
        {
            get { return projectName; }
            set
            {
                projectName = value;
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

    }
}
