/*
 * Shows a splash image, starts MechanicEscape.exe from the launcher's own folder when that file
 * exists, then shuts the launcher down. Everything runs in the window constructor and blocks the
 * UI thread during both sleeps.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace MechanicEscapeLauncher
{
    public partial class App : Application
    {
    }

    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            SplashScreen splashScreen = new SplashScreen("splash.png");
            // Passing false keeps the splash open until the application exits.
            splashScreen.Show(false);
            Thread.Sleep(1000);
            Process process = new Process();
            process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "MechanicEscape.exe";
            process.StartInfo.Arguments = "";
            if (File.Exists(process.StartInfo.FileName))
            {
                process.Start();
                Thread.Sleep(5000);
            }
            // Shutdown runs whether or not the game was started.
            Application.Current.Shutdown();
        }
    }
}
