using System.Windows;

namespace ERODS
{
    /// <summary>
    /// Starts eRODS: the main window is a RadWindow, so it is shown here rather than by StartupUri.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
