using System.Windows;
using QuaneVel.Properties;
using QuaneVel.Security;

namespace QuaneVel
{
    /// <summary>
    /// Shows the logged-in session from the settings and closes it.
    /// </summary>
    public partial class Configuration : Window
    {
        public Configuration()
        {
            InitializeComponent();
            labelTerminal.Content = AESExchange.decryptData(Settings.Default.terminal);
            labelUsuario.Content = AESExchange.decryptData(Settings.Default.nombres) + " " + AESExchange.decryptData(Settings.Default.apellidos);
            labelComercio.Content = AESExchange.decryptData(Settings.Default.comercioId);
            labelPuntoDeVenta.Content = AESExchange.decryptData(Settings.Default.puntodeventaId);
        }

        /// <summary>
        /// Clears isLoggedIn as LoginCard's failure paths do, so that the next start shows the
        /// login, and ends the application.
        /// </summary>
        private void buttonCerrarSesion_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.Upgrade();
            Settings.Default.isLoggedIn = false;
            Settings.Default.Save();
            Application.Current.Shutdown();
        }
    }
}
