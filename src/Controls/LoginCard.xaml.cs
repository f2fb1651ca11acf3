/*
 * Checks the terminal and password the user typed, sends them with a machine fingerprint and
 * public IP to a login service, and on acceptance stores the returned session fields encrypted in
 * the application settings, then opens MainWindow and closes the window hosting this control.
 * Every failure path sets isLoggedIn to false, saves the settings and shows a message. These
 * failures are a null reply, a non-zero response code, a payload that deserializes to null, a
 * rejected state, or any exception. The loading panel is switched on just before the service call
 * and switched off in the finally block. The login call runs inline in the click handler, so the
 * UI waits for it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Web.Script.Serialization;
using QuaneVel.Http;
using QuaneVel.Dto;
using QuaneVel.Security;
using QuaneVel.Util;
using QuaneVel.Controls;
using QuaneVel.Properties;

namespace QuaneVel.Controls
{
    /// <summary>
    /// Interaction logic for LoginCard.xaml
    /// </summary>
    public partial class LoginCard : UserControl
    {
        /// <summary>
        /// Outer reply envelope from the last login call; its responseData carries the JSON
        /// payload.
        /// </summary>
        ResponseDTO loginResponse;
        RequestLoginDTO loginRequest;
        /// <summary>
        /// Set only when the payload deserializes to a non-null object, so after a failed attempt
        /// it may still hold an earlier payload.
        /// </summary>
        ResponseLoginDTO responseLogin;
        CommonsClient commonsClient;

        public LoginCard()
        {
            InitializeComponent();
            // Points bindings in the XAML at this control's own members.
            this.DataContext = this;
        }

        /// <summary>
        /// Closes whichever window contains this control, found by walking up to its ancestor
        /// window.
        /// </summary>
        private void buttonCancelar_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.Close();
        }

        /// <summary>
        /// Validates the input, calls the login service, and persists the session or reports why
        /// the login failed.
        /// </summary>
        private void buttonAceptar_Click(object sender, RoutedEventArgs e)
        {
            // The panel text is filled in first, so it is ready when IsLoading is later set to
            // true.
            loadingPanel.txtMessage.Text = "Obteniendo Información";
            loadingPanel.txtSubMessage.Text = "Cargando, por favor espere ...";
            try
            {
                // Checks run in order: empty terminal, empty password, short terminal, short
                // password, all on trimmed text. For example, a terminal of " 1234 " trims to
                // "1234", which has length 4 and fails the third check.
                if (textBoxTerminal.Text.Trim().Equals(""))
                {
                    MessageBox.Show("Debe ingresar su terminal", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (textBoxClave.Password.Trim().Equals(""))
                {
                    MessageBox.Show("Debe ingresar su contraseña", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (textBoxTerminal.Text.Trim().Length < 5)
                {
                    MessageBox.Show("Debe ingresar una terminal entre 5 y 6 caracteres.", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (textBoxClave.Password.Trim().Length < 6)
                {
                    MessageBox.Show("Debe ingresar una contraseña entre 6 y 10 caracteres.", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Shows the loading panel; the finally block hides it again on every path.
                    loadingPanel.IsLoading = true;
                    if (loadingPanel.IsLoading)
                    {

                        // A new client and request are built on each attempt.
                        commonsClient = new CommonsClient();
                        loginRequest = new RequestLoginDTO();

                        loginRequest.terminal = textBoxTerminal.Text.Trim();
                        loginRequest.clave = textBoxClave.Password.Trim();
                        // The fingerprint and public IP are computed again on each attempt and
                        // sent with the credentials.
                        loginRequest.hid = FingerPrint.Value();
                        loginRequest.ip = HttpUtils.getPublicIp();
                        loginResponse = commonsClient.login(loginRequest);

                        if (loginResponse != null)
                        {
                            // A response code of 0 is treated as success; any other code shows the
                            // envelope's responseMessage.
                            if (loginResponse.responseCode == 0)
                            {
                                var serializer = new JavaScriptSerializer();
                                ResponseLoginDTO responseLogin = serializer.Deserialize<ResponseLoginDTO>(loginResponse.responseData.ToString());
                                if (responseLogin != null)
                                {
                                    this.responseLogin = responseLogin;
                                    Console.WriteLine("Estado " + responseLogin.state.ToString());
                                    // state decides acceptance; when it is false, the payload's
                                    // own message is shown.
                                    if (responseLogin.state)
                                    {
                                        // Upgrade carries settings over from an earlier
                                        // application version's settings file, if one exists,
                                        // before they are overwritten here.
                                        Properties.Settings.Default.Upgrade();


                                        // Each stored field is run through
                                        // AESExchange.encryptData, so code that reads these
                                        // settings must decrypt them with the matching routine;
                                        // only isLoggedIn is stored unencrypted.
                                        Properties.Settings.Default.terminal = AESExchange.encryptData(loginRequest.terminal);
                                        Properties.Settings.Default.password = AESExchange.encryptData(loginRequest.clave);
                                        Properties.Settings.Default.oficinaPropia = AESExchange.encryptData(responseLogin.oficinaPropia);
                                        Properties.Settings.Default.apellidos = AESExchange.encryptData(responseLogin.apellidos);
                                        Properties.Settings.Default.ciudad = AESExchange.encryptData(responseLogin.ciudad);
                                        Properties.Settings.Default.comercioId = AESExchange.encryptData(responseLogin.comercioId);
                                        Properties.Settings.Default.diferencia = AESExchange.encryptData(responseLogin.diferencia);
                                        Properties.Settings.Default.documento = AESExchange.encryptData(responseLogin.documento);
                                        Properties.Settings.Default.estado = AESExchange.encryptData(responseLogin.estado);
                                        Properties.Settings.Default.idHuella = AESExchange.encryptData(responseLogin.idHuella);
                                        Properties.Settings.Default.idUsuario = AESExchange.encryptData(responseLogin.idUsuario);
                                        Properties.Settings.Default.inpeId = AESExchange.encryptData(responseLogin.inpeId);
                                        Properties.Settings.Default.ip = AESExchange.encryptData(responseLogin.ip);
                                        Properties.Settings.Default.nombres = AESExchange.encryptData(responseLogin.nombres);
                                        Properties.Settings.Default.puerto = AESExchange.encryptData(responseLogin.puerto);
                                        Properties.Settings.Default.puntodeventaId = AESExchange.encryptData(responseLogin.puntodeventaId);
                                        Properties.Settings.Default.terminalId = AESExchange.encryptData(responseLogin.terminalId);
                                        Properties.Settings.Default.usuaCuenta = AESExchange.encryptData(responseLogin.usuaCuenta);
                                        Properties.Settings.Default.trace = AESExchange.encryptData(responseLogin.trace);
                                        Properties.Settings.Default.isLoggedIn = true;
                                        // Save writes all the assignments above in one step; until
                                        // this call they exist only in memory.
                                        Properties.Settings.Default.Save();

                                        // MainWindow is shown before the host window closes, so
                                        // one window stays open in between.
                                        MainWindow mainWindow = new MainWindow();
                                        mainWindow.Show();
                                        var window = Window.GetWindow(this);
                                        window.Close();
                                    }
                                    else
                                    {
                                        // A rejected login clears isLoggedIn so that no earlier
                                        // true value survives in the saved settings.
                                        Properties.Settings.Default.Upgrade();
                                        Properties.Settings.Default.isLoggedIn = false;
                                        Properties.Settings.Default.Save();
                                        MessageBox.Show(responseLogin.message, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                }
                                else
                                {
                                    // The deserializer returned null even though the service
                                    // reported success.
                                    Properties.Settings.Default.Upgrade();
                                    Properties.Settings.Default.isLoggedIn = false;
                                    Properties.Settings.Default.Save();
                                    MessageBox.Show("Error de Serialización Login", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                            else
                            {
                                // The service answered with a non-zero response code.
                                Properties.Settings.Default.Upgrade();
                                Properties.Settings.Default.isLoggedIn = false;
                                Properties.Settings.Default.Save();
                                MessageBox.Show(loginResponse.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            // commonsClient.login returned null, which is reported as no reply
                            // from the server.
                            Properties.Settings.Default.Upgrade();
                            Properties.Settings.Default.isLoggedIn = false;
                            Properties.Settings.Default.Save();
                            MessageBox.Show("No hubo respuesta del servidor.", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        loadingPanel.IsLoading = true;
                    } 
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, the service call, deserialization, encryption or
                // saving lands here. The session flag is cleared, and the exception text is shown
                // with an "EXC " prefix.
                Console.WriteLine(ex);
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.isLoggedIn = false;
                Properties.Settings.Default.Save();
                MessageBox.Show("EXC "+ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after every branch, including validation failures where the panel was never
                // switched on.
                loadingPanel.IsLoading = false;
            }
            
        }

    }
}
