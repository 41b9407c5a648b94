/*
 * Code-behind for a window that binds to a caller-supplied SampleWindowViewModel and fills the
 * combo box CmbBox with sixteen fixed option strings. It also exposes a ProjectName value and
 * moves the window when the user drags a border.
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
    /// Interaction logic for ExampleWithForms.xaml
    /// </summary>
    public partial class ExampleWithForms : Window
    {

        private SampleWindowViewModel _mainWindowViewModel;
        /// <summary>
        /// Public field behind ProjectName, starting at "Addin Name"; code can change it directly
        /// or through the property.
        /// </summary>
        public string projectName = "Addin Name";
        public ExampleWithForms(SampleWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            _mainWindowViewModel = mainWindowViewModel;
            this.DataContext = _mainWindowViewModel;

            var items = new List<string> { "Opción 1", "Opción 2", "Opción 3","Opción 4", "Opción 5", "Opción 6", "Opción 7","Opción 8", "Opción 9", "Opción 10", "Opción 11","Opción 12", "Opción 13", "Opción 14", "Opción 15","Opción 16" };
            // The items are set on the control itself, not through the view model, so the shared
            // DataContext does not hold them.
            CmbBox.ItemsSource = items;
        }

        /// <summary>
        /// A plain property with no change notification, so a binding reads its value once and does
        /// not see later sets.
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
