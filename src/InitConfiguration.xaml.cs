using System;
using System.IO;
using System.Windows;
using QuaneVel.Properties;
using QuaneVel.Util;

namespace QuaneVel
{
    /// <summary>
    /// Interaction logic for InitConfiguration.xaml
    /// </summary>
	public partial class InitConfiguration : Window
    {
        ApplicationUtils applicationUtils;
        
        public InitConfiguration()
        {
            // Redirect first so the login-state line below lands in the log file.
            writeLog();
            Console.WriteLine("Propertie is logged in " + Settings.Default.isLoggedIn);
            if (!Settings.Default.isLoggedIn)
            {
                InitializeComponent();
                applicationUtils = new ApplicationUtils();
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Settings.Default.Upgrade();
                Settings.Default.isLoggedIn = true;
                Settings.Default.Save();
                // The main window is shown before Close so an open window remains and the
                // application keeps running. Close waits until the framework has shown this
                // window: one closed in its constructor can no longer be shown.
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();
                
                Dispatcher.BeginInvoke(new Action(Close));
            }

        }

     
        
        public void writeLog()
        {
            FileStream fileStream;
            StreamWriter streamWriter;
            try
            {
                string tempPath = System.IO.Path.GetTempPath();
                Console.WriteLine("Temporary Folder " + tempPath);
                // Create empties any earlier log, so no tail of a longer run remains; AutoFlush
                // writes each line as it comes, so nothing is lost at exit.
                fileStream = new FileStream(tempPath+"palog.txt", FileMode.Create, FileAccess.Write);
                streamWriter = new StreamWriter(fileStream);
                streamWriter.AutoFlush = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot open Redirect.txt for writing");
                Console.WriteLine(e.Message);
                return;
            }
            // Reached only when the file opened; otherwise Console keeps its original output.
            Console.SetOut(streamWriter);
           
        }

        public InitConfiguration getInstance()
        {
            return this;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
        }
    }
}
