using System;
using System.Windows;

namespace FlatOut_Tools
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The game folder is the first argument, else the current folder. The window adds
            // \Savegame itself.
            string path = e.Args.Length > 0 ? e.Args[0] : Environment.CurrentDirectory;
            var windowEditNick = new WindowEditNick(path);
            windowEditNick.Show();
        }
    }
}
