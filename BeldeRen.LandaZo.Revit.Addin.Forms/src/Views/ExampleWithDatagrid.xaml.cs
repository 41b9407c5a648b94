/*
 * Code-behind for a window that uses a caller-supplied SampleWindowViewModel as its binding
 * source. Its constructor fills the grid named Matrix with a fixed in-memory list of User rows,
 * and dragging a border moves the window.
 */
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// Interaction logic for ExampleWithDatagrid.xaml
    /// </summary>
    public partial class ExampleWithDatagrid : Window
    {

        private SampleWindowViewModel _mainWindowViewModel;
        public ExampleWithDatagrid(SampleWindowViewModel mainWindowViewModel)
        {
            InitializeComponent();
            _mainWindowViewModel = mainWindowViewModel;
            this.DataContext = _mainWindowViewModel;

            // Four fixed rows, two of which share the same birthday.
            var users = new List<User>
        {
            new User { Id = 1, Name = "John Doe", Birthday = new DateTime(1971, 7, 23) },
            new User { Id = 2, Name = "Jane Doe", Birthday = new DateTime(1974, 1, 17) },
            new User { Id = 3, Name = "Sammy Doe", Birthday = new DateTime(1991, 9, 2) },
            new User { Id = 4, Name = "ddd", Birthday = new DateTime(1991, 9, 2) }
        };
            // The rows go straight to the grid rather than through the view model, so the shared
            // DataContext never holds them.
            Matrix.ItemsSource = users;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Row type for the grid. Bindings in the grid can read its three settable properties, and
        /// the class raises no change notifications.
        /// </summary>
        public class User
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public DateTime Birthday { get; set; }
        }

    }
}
