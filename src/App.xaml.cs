using System.Windows;

namespace LorriFen
{
    /// <summary>
    /// Interaction logic for App.xaml: starts with the scoreboard window, which opens Tools.
    /// </summary>
    public partial class App : Application
    {
    }
}
