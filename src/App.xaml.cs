using System.Windows;

namespace CCWirelessRepeaterConfigurator
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
    }
}
