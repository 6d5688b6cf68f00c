/*
 * Opens the main window and makes a new MainWindowVM the data context for its XAML bindings.
 */
using System.Windows;
using CCWirelessRepeaterConfigurator.View_Models;

namespace CCWirelessRepeaterConfigurator.Windows
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowVM();
        }
    }
}
