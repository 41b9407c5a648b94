using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// Interaction logic for ExamplePopup.xaml
    /// </summary>
    public partial class ExamplePopup : Window
    {
        private SampleWindowViewModel _mainWindowViewModel;
        public ExamplePopup(SampleWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            _mainWindowViewModel = mainWindowViewModel;
            this.DataContext = _mainWindowViewModel;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
