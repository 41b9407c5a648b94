/*
 * Code-behind for a borderless window that uses a caller-supplied SampleWindowViewModel as its
 * binding source and lets the user move the window by dragging a border.
 */
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// Interaction logic for ExampleSimple.xaml
    /// </summary>
    public partial class ExampleSimple : Window
    {

        private SampleWindowViewModel _mainWindowViewModel;
        public ExampleSimple(SampleWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            _mainWindowViewModel = mainWindowViewModel;
            // The view model is assigned after InitializeComponent, so the XAML bindings resolve
            // against it once the window loads.
            this.DataContext = _mainWindowViewModel;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

    }
}
