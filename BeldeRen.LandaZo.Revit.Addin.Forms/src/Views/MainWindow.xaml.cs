/*
 * Hosts a launcher window whose DataContext is the SampleWindowViewModel passed to its
 * constructor. Each button handler opens a new example window that receives that same view model
 * instance, so all of those windows bind to one shared state. Windows are shown non-modally.
 */
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    public partial class MainWindow : Window
    {
        private SampleWindowViewModel _mainWindowViewModel;
        public MainWindow(SampleWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();

            _mainWindowViewModel = mainWindowViewModel;

            DataContext = _mainWindowViewModel;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left mouse button is held, and throws
            // InvalidOperationException if that button is not down.
            DragMove();
        }
        private void Open_Example1(object sender, RoutedEventArgs e)
        {
            var window = new ExampleSimple(_mainWindowViewModel);
            // Show returns immediately, so repeated clicks open additional independent copies.
            window.Show();
        }
        private void Open_Example1b(object sender, RoutedEventArgs e)
        {
            var window = new ExampleWithForms(_mainWindowViewModel);
            window.Show();
        }
        private void Open_Example2(object sender, RoutedEventArgs e)
        {
            var window = new ExamplePopup(_mainWindowViewModel);
            window.Show();
        }
        private void Open_Example3(object sender, RoutedEventArgs e)
        {
            var window = new ExampleWithDatagrid(_mainWindowViewModel);
            window.Show();
        }
        private void Open_Example4(object sender, RoutedEventArgs e)
        {
            var window = new ExampleWithGrids(_mainWindowViewModel);
            window.Show();
        }
    }
}
