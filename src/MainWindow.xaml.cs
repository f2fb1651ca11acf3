/*
 * Drives the sales window: it turns server product lists into generated buttons, sells recharges,
 * data packages and an optional assistance product, and shows the balance and the latest
 * transactions. Startup is a chain: on the startup timer's fifth tick getRechargeProducts runs,
 * and each finally block starts the next step, through getAssistanceProducts and getBalance to
 * getPackageProducts. Choices are kept in string fields where "00" means nothing chosen, and the
 * sale handlers refuse to send while one still holds it. Each server call returns its ResponseDTO
 * directly to the handler; responseCode 0 marks success and the typed payload sits in
 * responseData.
 */
using System;
using System.Windows;
using System.IO;
using System.Web;
using QuaneVel.Http;
using QuaneVel.Dto;
using System.Security.Cryptography;
using QuaneVel.Security;
using QuaneVel.Util;
using System.Windows.Controls;
using QuaneVel.HelperClasess;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;


namespace QuaneVel
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing value for PanelLoading. The server handlers clear it in their finally blocks,
        /// and most of them set it to true before their request.
        /// </summary>
        private bool _panelLoading = false;
        private string _panelMainMessage = "Main Loading Message";
        private string _panelSubMessage = "Sub Loading Message";
        /// <summary>
        /// One client per server area, created with the window and reused for every call this
        /// window makes.
        /// </summary>
        private ReportsClient reportsClient = new ReportsClient();
        private DispatcherTimer timer = null;
        /// <summary>
        /// Hold the payload of the latest recharge, package and assistance sale. Each sale
        /// overwrites its own field and reads it right away, so nothing here lasts between sales in
        /// practice.
        /// </summary>
        private RechargeResponseDTO responseRechargeDTO = null;
        private PackageResponseDTO responsePackageDTO = null;
        private AssistanceResponseDTO assistanceResponseDTO = null;
        private RechargeClient rechargeClient = new RechargeClient();
        private CarriersClient carriersClient = new CarriersClient();
        private AssistanceClient assistanceClient = new AssistanceClient();
        private PackageClient packageClient = new PackageClient();
        private CommonsClient commonsClient = new CommonsClient();
        /// <summary>
        /// Copy of the assistance checkbox, taken when a carrier button or the recharge button is
        /// clicked. rechargeButton_Click reads it after a successful recharge to decide whether to
        /// sell assistance too.
        /// </summary>
        private Boolean asist = false;
        /// <summary>
        /// Filled by getAssistanceProducts when it finds product "034". Until then both stay empty,
        /// and the constructor keeps the assistance checkbox disabled.
        /// </summary>
        private string assistanceProductNumber = "";
        private string assistanceProductAmount = "";
        /// <summary>
        /// Ticks counted by timer_Tick. It is never reset, and the fifth tick stops the timer and
        /// starts loading.
        /// </summary>
        private int cont = 0;
        /// <summary>
        /// Product number of the chosen recharge carrier, with the "N_" button prefix removed. "00"
        /// means no carrier is chosen, and cleanFields puts it back after each successful recharge.
        /// </summary>
        private string carrierNumberSelected = "00";
        /// <summary>
        /// Provider id of the chosen package button, with "P_" removed. getPackageCategories sends
        /// it as proveedorId.
        /// </summary>
        private string carrierPackageSelected = "00";
        /// <summary>
        /// Category id with "C_" removed. getPackages sends it as categoriaId, and picking another
        /// provider resets it to "00".
        /// </summary>
        private string categoriePackageSelected = "00";
        private ApplicationUtils applicationUtils;
        /// <summary>
        /// The Unicode line separator (U+2028) and paragraph separator (U+2029), each held as a
        /// one-character string.
        /// </summary>
        private string lineSeparator = ((char)0x2028).ToString();
        private string paragraphSeparator = ((char)0x2029).ToString();
        /// <summary>
        /// Item last picked in comboBoxPackages, which can be the "00" placeholder that getPackages
        /// appends. rechargeButtonPackage_Click reads its id and valor to build the sale.
        /// </summary>
        private PaqueteDTO packageSelected = null;

        /// <summary>
        /// DataContext is the window itself, so bindings without a source of their own resolve
        /// against PanelLoading and the command properties. The assistance checkbox starts disabled
        /// until getAssistanceProducts finds the assistance product. The user's first and last
        /// names are stored encrypted in the settings and are decrypted here for the label.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = this;
            labelVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            asistencia.IsEnabled = false;
            applicationUtils = new ApplicationUtils();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            labelUsuario.Content = AESExchange.decryptData(Properties.Settings.Default.nombres) + " " + AESExchange.decryptData(Properties.Settings.Default.apellidos);
        }

        private void Window_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends all later Console output to palog.txt in the working directory. If the file can't
        /// be opened, the error goes to the current output and Console keeps writing where it did
        /// before.
        /// </summary>
        public void writeLog()
        {
            FileStream ostrm;
            StreamWriter writer;
            try
            {
                // Create empties any existing palog.txt, so no bytes of a longer earlier run
                // remain after the new output; AutoFlush writes each line as it comes.
                ostrm = new FileStream("./palog.txt", FileMode.Create, FileAccess.Write);
                writer = new StreamWriter(ostrm);
                writer.AutoFlush = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot open Redirect.txt for writing");
                Console.WriteLine(e.Message);
                return;
            }
            Console.SetOut(writer);
        }

        /// <summary>
        /// Validates the recharge form, sends the recharge, and on success refreshes the recharge
        /// report, sells assistance if it was ticked, and clears the form. The checks run in order,
        /// and only the first one that fails is shown. They sit inside the try, so the finally
        /// block also runs after a refused form.
        /// </summary>
        private void rechargeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (carrierNumberSelected.Equals("00"))
                {
                    MessageBox.Show("Debe seleccionar un operador", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (string.IsNullOrEmpty(msisdn.Text))
                {
                    MessageBox.Show("Debe ingresar el número celular a recargar", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (string.IsNullOrEmpty(amount.Text) || amount.Text.Trim().Equals("0"))
                {
                    MessageBox.Show("Debe ingresar el monto a recargar", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (string.IsNullOrEmpty(password.Password))
                {
                    MessageBox.Show("Debe ingresar la clave de venta", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else if (msisdn.Text.Trim().Length < 10)
                {
                    MessageBox.Show("Número a recargar debe estar entre 10 y 12 dígitos.", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else {
                    // The checkbox is read again at send time, so a change made after choosing the
                    // carrier still counts.
                    asist = asistencia.IsChecked.Value;
                    Console.WriteLine("Assistance --> " + asist.ToString());
                    loadingPanel.txtMessage.Text = "Realizando transacción";
                    loadingPanel.txtSubMessage.Text = "Eviando recarga ...";
                    PanelLoading = true;
                    ResponseDTO response;
                    RechargeRequestDTO requestRecharge = new RechargeRequestDTO();
                    requestRecharge.password = password.Password.Trim();
                    Console.WriteLine("Product Number " + carrierNumberSelected);
                    requestRecharge.productNumber = carrierNumberSelected;
                    requestRecharge.msisdn = msisdn.Text.Trim();
                    // This request reads the terminal setting, while the other requests in this
                    // window read terminalId.
                    requestRecharge.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminal);
                    // Every dot is removed and two zeros are appended. "5.000" becomes "5000" and
                    // then "500000", and "12" becomes "1200".
                    requestRecharge.amount = amount.Text.Trim().Replace(".", "") + "00";
                    requestRecharge.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                    requestRecharge.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                    response = rechargeClient.makeRecharge(requestRecharge);
                    Console.WriteLine("Response Recharge " + response?.responseMessage + " data ---> " + response?.responseData);
                    // Failures are shown in three ways: a null response says there was no answer,
                    // a non-zero code shows the server's message as it is, and code 0 with no
                    // payload says the answer could not be read.
                    if (response != null)
                    {
                        if (response.responseCode == 0)
                        {
                            responseRechargeDTO = (RechargeResponseDTO)response.responseData;
                            if (responseRechargeDTO != null)
                            {
                                // state false means the server refused the sale. Its message is
                                // shown, and the form keeps its values for another try.
                                if (responseRechargeDTO.state)
                                {
                                    MessageBox.Show("Recarga exitosa # " + responseRechargeDTO.transactionID, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                    // Refreshes the transaction grid with the "1" report before
                                    // any assistance sale is tried. getReportLastTransaction shows
                                    // its own loading text while it runs.
                                    getReportLastTransaction("1");
                                    Console.WriteLine("Assist Evaluation :) " + asist.ToString());
                                    // Assistance is sold only after a successful recharge. It goes
                                    // to the same number with the same sale password, using the
                                    // product number and amount that getAssistanceProducts stored.
                                    if (asist)
                                    {
                                        AssistanceRequestDTO requestAssistance = new AssistanceRequestDTO();
                                        requestAssistance.msisdn = msisdn.Text.Trim();
                                        requestAssistance.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                                        requestAssistance.password = password.Password.Trim();
                                        requestAssistance.productNumber = assistanceProductNumber;
                                        requestAssistance.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminal);
                                        requestAssistance.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                                        requestAssistance.amount = assistanceProductAmount;
                                        requestAssistance.cedula = "1";
                                        response = assistanceClient.makeAssistance(requestAssistance);
                                        if (response != null)
                                        {
                                            if (response.responseCode == 0)
                                            {
                                                assistanceResponseDTO = (AssistanceResponseDTO)response.responseData;

                                                if (assistanceResponseDTO != null)
                                                {
                                                    if (assistanceResponseDTO.state)
                                                    {
                                                        MessageBox.Show("Asistencia exitosa # " + assistanceResponseDTO.transactionID, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show(assistanceResponseDTO.message, "Información", MessageBoxButton.OK, MessageBoxImage.Warning);
                                                    }
                                                }
                                                else
                                                {
                                                    MessageBox.Show("Error recibiendo respuesta", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                            }
                                        }
                                        else
                                        {
                                            MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                                        }
                                    }
                                    // Runs after every successful recharge, whatever the
                                    // assistance outcome. A refused recharge never reaches this
                                    // line.
                                    cleanFields();
                                }
                                else
                                {
                                    MessageBox.Show(responseRechargeDTO.message, "Información", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Error recibiendo respuesta", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                            }

                        }
                        else
                        {
                            MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // getBalance shows its own loading panel and then calls getPackageProducts. So
                // every click on this button, even a refused one, ends with a fresh balance and
                // rebuilt package provider buttons.
                PanelLoading = false;
                getBalance(null,null);

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each set raises PropertyChanged even when the value is unchanged, so listeners see every
        /// toggle.
        /// </summary>
        public bool PanelLoading
        {
            get { return _panelLoading; }
            set
            {
                _panelLoading = value;
                RaisePropertyChanged("PanelLoading");
            }
        }


        public string PanelMainMessage
        {
            get { return _panelMainMessage; }
            set
            {
                _panelMainMessage = value;
                RaisePropertyChanged("PanelMainMessage");
            }
        }


        public string PanelSubMessage
        {
            get { return _panelSubMessage; }
            set
            {
                _panelSubMessage = value;
                RaisePropertyChanged("PanelSubMessage");
            }
        }

        /// <summary>
        /// Each read builds a new DelegateCommand. PanelCloseCommand and HidePanelCommand both only
        /// set PanelLoading to false.
        /// </summary>
        public ICommand PanelCloseCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    PanelLoading = false;
                });
            }
        }

        public ICommand ShowPanelCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    PanelLoading = true;
                });
            }
        }

        public ICommand HidePanelCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    PanelLoading = false;
                });
            }
        }


        /// <summary>
        /// Sets PanelSubMessage to "Message: " followed by the current local time, formatted with
        /// the current culture.
        /// </summary>
        public ICommand ChangeSubMessageCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    PanelSubMessage = string.Format("Message: {0}", DateTime.Now);
                });
            }
        }

        /// <summary>
        /// With no subscriber the event field is null, and nothing is raised.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void cleanButton_Click(object sender, RoutedEventArgs e)
        {
            cleanFields();
        }
        /// <summary>
        /// Resets the recharge tab: it unticks assistance, returns the carrier choice to "00" with
        /// its prompt label, and empties the number, amount and password. The carrier buttons and
        /// the stored assistance product stay as they are.
        /// </summary>
        private void cleanFields()
        {
            asistencia.IsChecked = false;
            carrierNumberSelected = "00";
            carrierCode.Content = "Seleccione el operador.";
            amount.Text = string.Empty;
            msisdn.Text = string.Empty;
            password.Clear();

        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the package provider buttons in gridPackageCarriers from the server list,
        /// sorted by provDesc. It is the last step of the loading chain and runs again after every
        /// getBalance. It sets no loading text and only clears PanelLoading at the end.
        /// </summary>
        private void getPackageProducts(object sender, RoutedEventArgs e)
        {
            try
            {
                int i = 0;
                int j = 0;
                // Maps a provider id to the number used in its image file name. An id that isn't
                // listed throws KeyNotFoundException in the image lookup below, and that provider
                // keeps its text label.
                Dictionary<string, string> imgList = new Dictionary<string, string>
                {
                    { "3", "652" },
                    { "12","350" }
                };
                
                ResponseDTO response;
                GetPackageProductsRequestDTO requestPackageProducts = new GetPackageProductsRequestDTO();
                requestPackageProducts.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                // The same "8" is sent by getPackages and is used for the package report.
                requestPackageProducts.tipoProducto = "8";
                requestPackageProducts.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                requestPackageProducts.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                GetPackageProductsResponseDTO responseRequest;
                response = carriersClient.getPackageProducts(requestPackageProducts);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                        responseRequest = (GetPackageProductsResponseDTO)response.responseData;
                       Console.WriteLine("Products Package " + responseRequest.products);
                        // A null products list stays null through ?., so nothing is sorted and the
                        // count check below shows the server message.
                        responseRequest.products = responseRequest.products?.OrderBy(o => o.provDesc).ToList();
                        if (responseRequest.products != null && responseRequest.products.Count > 0)
                        {
                            // The buttons of an earlier refresh go before this one's are added.
                            gridPackageCarriers.Children.Clear();
                            for (int line = 0; line < responseRequest.products.Count; line++)
                            {

                                Button carrier = new Button();
                                // The prefix marks the button as a package provider and makes the
                                // name start with a letter, as WPF element names must.
                                // dynamicPackageButton_Click strips it to get the id back.
                                carrier.Name = "P_"+responseRequest.products[line].id;

                                carrier.Style = (Style)this.FindResource("roundButtonTemplate");
                                carrier.Margin = new Thickness(3, 8, 0, 0);
                                carrier.Content = responseRequest.products[line].provDesc;
                                try
                                {
                                    // The file name comes from imgList, not from the id itself.
                                    // The check against the embedded resource names decides
                                    // whether an image is used, and the bitmap is then loaded from
                                    // the relative media path.
                                    var urlPath = new Uri("media/product_" + imgList[responseRequest.products[line].id.Trim()] + ".png", UriKind.Relative);
                                    if (Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("QuaneVel.Resources.product_" + imgList[responseRequest.products[line].id.Trim()] + ".png"))
                                    {
                                        BitmapImage bitmap = new BitmapImage(urlPath);
                                        Console.WriteLine("URI "  + bitmap);
                                        Image image = new Image();
                                        image.Source = bitmap;
                                        image.Stretch = Stretch.Fill;
                                        image.MaxWidth = 56;
                                        image.MaxHeight = 55;
                                        carrier.Content = image;

                                    }
                                    else
                                    {
                                        carrier.Content = responseRequest.products[line].provDesc;
                                    }
                                }
                                catch (KeyNotFoundException knf)
                                {
                                    // Reached for provider ids not in imgList; the text label set
                                    // above is kept.
                                    Console.WriteLine("Key not found " + knf.Message);
                                    carrier.Content = responseRequest.products[line].provDesc;
                                }
                                catch (DirectoryNotFoundException ex)
                                {
                                    // If loading the bitmap fails with a missing directory, the
                                    // provider still gets a text button and the loop goes on.
                                    Console.WriteLine("Exception in image " + ex);
                                    Console.WriteLine("Setting label to button carrier " + responseRequest.products[line].provDesc);

                                    carrier.Content = responseRequest.products[line].provDesc;
                                }
                                // Uid carries the display name, which the click handler copies to
                                // labelPackageCarrier.
                                carrier.Uid = responseRequest.products[line].provDesc;
                                carrier.Click += new RoutedEventHandler(dynamicPackageButton_Click);
                                Grid.SetRow(carrier, j);
                                Grid.SetColumn(carrier, i);
                                gridPackageCarriers.Children.Add(carrier);

                                Console.WriteLine("Button " + responseRequest.products[line].provDesc + " Added");

                                // The buttons fill rows of five. Items 0–4 go to row 0, columns
                                // 0–4, and items 5–9 go to row 1. From item 10 on, j stays 2 and i
                                // keeps growing, so item 12 lands in row 2, column 2, and item 16
                                // lands in column 6.
                                if (line == 4)
                                {
                                    j++;
                                    i = 0;
                                    Console.WriteLine("Reset X first time");
                                }
                                else if (line == 9)
                                {
                                    j++;
                                    i = 0;
                                    Console.WriteLine("Reset X second time");
                                }
                                else
                                {
                                    i++;
                                }


                            }
                        }
                        else
                        {
                            // An empty or missing list shows the server's message even though
                            // responseCode was 0. The earlier buttons stay, because Clear only
                            // runs for a non-empty list.
                            MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else
                {
                    MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // PanelLoading is only cleared here. It is not set at the start, since getBalance
                // has just shown and hidden the panel before calling this.
                PanelLoading = false;
            }
        }

        /// <summary>
        /// Builds the recharge carrier buttons in gridCarriers, sorted by productName. It adds them
        /// to the grid without clearing it first. Its finally block starts getAssistanceProducts,
        /// the next step of the loading chain.
        /// </summary>
        private void getRechargeProducts(object sender, RoutedEventArgs e)
        {
            try
            {
                int i = 0;
                int j = 0;
                ResponseDTO response;
                GetProductsRequestDTO requestProducts = new GetProductsRequestDTO();
                requestProducts.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                // The same "1" is passed to getReportLastTransaction after a recharge.
                requestProducts.tipo = "1";
                requestProducts.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                requestProducts.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                GetProductsResponseDTO responseRequest;
                response = carriersClient.getRechargeProducts(requestProducts);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                        responseRequest = (GetProductsResponseDTO)response.responseData;
                        Console.WriteLine("Products Recharge " + responseRequest.products);
                        responseRequest.products = responseRequest.products?.OrderBy(o => o.productName).ToList();
                        if (responseRequest.products != null && responseRequest.products.Count > 0)
                        {

                            for (int line = 0; line < responseRequest.products.Count; line++)
                            {

                                Button carrier = new Button();
                                // dynamicButton_Click removes "N_" to get the product number back.
                                carrier.Name = "N_" + responseRequest.products[line].productNumber;

                                carrier.Style = (Style)this.FindResource("roundButtonTemplate");
                                carrier.Margin = new Thickness(3, 8, 0, 0);
                                carrier.Content = responseRequest.products[line].productName;
                                try
                                {
                                     // The file name is built straight from the trimmed product
                                     // number; for example, "45" looks for the resource
                                     // QuaneVel.Resources.product_45.png. Only
                                     // DirectoryNotFoundException is caught here. Any other error
                                     // leaves the loop through the outer catch, and the carriers
                                     // after it get no button.
                                     var urlPath = new Uri("media/product_" + responseRequest.products[line].productNumber.Trim() + ".png", UriKind.Relative);
                                    if (Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("QuaneVel.Resources.product_" + responseRequest.products[line].productNumber.Trim() + ".png"))
                                    {
                                        BitmapImage bitmap = new BitmapImage(urlPath);
                                        Console.WriteLine("URI "  + bitmap);
                                        Image image = new Image();
                                        image.Source = bitmap;
                                        image.Stretch = Stretch.Fill;
                                        image.MaxWidth = 56;
                                        image.MaxHeight = 55;
                                        carrier.Content = image;

                                    }
                                    else
                                    {
                                        carrier.Content = responseRequest.products[line].productName;
                                    }
                                }
                                catch (DirectoryNotFoundException ex)
                                {
                                    Console.WriteLine("Exception in image " + ex);
                                    Console.WriteLine("Setting label to button carrier " + responseRequest.products[line].productName);
                                    carrier.Content = responseRequest.products[line].productName;
                                }
                                carrier.Uid = responseRequest.products[line].productName;
                                carrier.Click += new RoutedEventHandler(dynamicButton_Click);
                                Grid.SetRow(carrier, j);
                                Grid.SetColumn(carrier, i);
                                gridCarriers.Children.Add(carrier);

                                Console.WriteLine("Button " + responseRequest.products[line].productName + " Added");

                                // Same five-per-row placement as in getPackageProducts.
                                if (line == 4)
                                {
                                    j++;
                                    i = 0;
                                    Console.WriteLine("Reset X first time");
                                }
                                else if (line == 9)
                                {
                                    j++;
                                    i = 0;
                                    Console.WriteLine("Reset X second time");
                                }
                                else
                                {
                                    i++;
                                }


                            }
                        }
                        else
                        {
                            MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else
                {
                    MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                PanelLoading = false;
                // Runs even if loading the carriers failed, so assistance, balance and package
                // providers still load.
                getAssistanceProducts(null, null);
            }
        }

        /// <summary>
        /// Choosing a carrier resets the package combo box to its placeholder, copies the carrier
        /// name to carrierCode, and stores the number. For example, button N_45 gives "45". Replace
        /// removes every "N_" in the name, not only the prefix.
        /// </summary>
        private void dynamicButton_Click(object sender, RoutedEventArgs e)
        {
            comboBoxPackages.SelectedValue = "00";
            asist = asistencia.IsChecked.Value;
            Console.WriteLine("Assistance --> " + asist.ToString());
            String name = (sender as Button).Name;
            String uid = (sender as Button).Uid;
            carrierCode.Content = uid;
            carrierNumberSelected = name.Replace("N_","");
            Console.WriteLine("Clicked " + uid + " Code " + name);
        }

        /// <summary>
        /// Choosing a provider drops any earlier category choice: its buttons, its label and its id
        /// "00" are reset first. getPackageCategories then adds the new provider's categories
        /// without clearing gridCategories itself.
        /// </summary>
        private void dynamicPackageButton_Click(object sender, RoutedEventArgs e)
        {
            comboBoxPackages.SelectedValue = "00";
            gridCategories.Children.Clear();
            labelPackageCategorie.Content = "";
            categoriePackageSelected = "00";
            String name = (sender as Button).Name;
            String uid = (sender as Button).Uid;
            carrierPackageSelected = name.Replace("P_", "");
            Console.WriteLine("Clicked Prov " + uid + " Id " + name);
            labelPackageCarrier.Content = uid;
            if(carrierPackageSelected != null)
            {
                getPackageCategories(null,null);
            }
        }

        /// <summary>
        /// Stores the category id with "C_" removed and loads its packages into comboBoxPackages.
        /// The provider choice stays as it is.
        /// </summary>
        private void dynamicCategoriesPackageButton_Click(object sender, RoutedEventArgs e)
        {
            String name = (sender as Button).Name;
            String uid = (sender as Button).Uid;
            categoriePackageSelected = name.Replace("C_", "");
            Console.WriteLine("Clicked Cat " + uid + " Id " + name);
            comboBoxPackages.SelectedValue = "00";
            labelPackageCategorie.Content = uid;
            if (categoriePackageSelected != null)
            {
                getPackages(null, null);
            }
        }

        /// <summary>
        /// Loads the packages of categoriePackageSelected into comboBoxPackages, replacing the
        /// earlier list.
        /// </summary>
        private void getPackages(object sender, RoutedEventArgs e)
        {
            try
            {
                PanelLoading = true;
                loadingPanel.txtMessage.Text = "Obteniendo Información";
                loadingPanel.txtSubMessage.Text = "Cargando paquetes ...";
                ResponseDTO response;
                GetPackageRequestDTO requestPackage = new GetPackageRequestDTO();
                requestPackage.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                requestPackage.tipoProducto = "8";
                requestPackage.categoriaId = categoriePackageSelected;
                requestPackage.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                requestPackage.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                response = packageClient.getPackages(requestPackage);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                        GetPackageResponseDTO responseRequest = (GetPackageResponseDTO)response.responseData;
                        List<PaqueteDTO> temporalList = responseRequest.paquetes;
                        // The placeholder is added to the end of the server's own list, with id
                        // "00". rechargeButtonPackage_Click treats that id as no package chosen. A
                        // null paquetes list makes Add throw, which ends in the general catch.
                        PaqueteDTO emptyPaqueteDTO = new PaqueteDTO();
                        emptyPaqueteDTO.id = "00";
                        emptyPaqueteDTO.descripcion = "Seleccione el paquete.";
                        temporalList.Add(emptyPaqueteDTO);
                        comboBoxPackages.SelectedValue = "00";
                        comboBoxPackages.ItemsSource = temporalList;
                    }
                    else
                    {
                        MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
                else
                {
                    MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                PanelLoading = false;

            }
        }

        /// <summary>
        /// Builds category buttons in gridCategories for carrierPackageSelected. It does not clear
        /// the grid, so callers must clear gridCategories first, as dynamicPackageButton_Click
        /// does.
        /// </summary>
        private void getPackageCategories(object sender, RoutedEventArgs e)
        {
            try
            {
                int i = 0;
                int j = 0;
                PanelLoading = true;
                loadingPanel.txtMessage.Text = "Obteniendo Información";
                loadingPanel.txtSubMessage.Text = "Cargando categorias ...";
                ResponseDTO response;
                GetPackageCategoriesRequestDTO requestCategories = new GetPackageCategoriesRequestDTO();
                GetPackageCategoriesResponseDTO responseCategories;
                requestCategories.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                requestCategories.proveedorId = carrierPackageSelected;
                requestCategories.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                requestCategories.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId); 
                response = packageClient.getPackageCategories(requestCategories);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                         responseCategories = (GetPackageCategoriesResponseDTO)response.responseData;
                         Console.WriteLine("Categories on  Packages " + responseCategories.categorias);
                        // A null list shows the no-categories message, while an empty list falls
                        // through to the server's own message below. Both are checked after
                        // sorting by trimmed description.
                        if (responseCategories.categorias != null)
                        {
                            responseCategories.categorias = responseCategories.categorias.OrderBy(o => o.descripcion.Trim()).ToList();
                            if (responseCategories.categorias != null && responseCategories.categorias.Count > 0)
                            {
                                for (int line = 0; line < responseCategories.categorias.Count; line++)
                                {

                                    Button category = new Button();
                                    // dynamicCategoriesPackageButton_Click removes "C_" to get the
                                    // category id back.
                                    category.Name = "C_" + responseCategories.categorias[line].id;

                                    category.Style = (Style)this.FindResource("roundButtonTemplate");
                                    category.Margin = new Thickness(3, 8, 0, 0);
                                    category.Content = responseCategories.categorias[line].descripcion;
                                    try
                                    {
                                        // Here any exception while building the image falls back
                                        // to text, not only a missing directory. So one bad entry
                                        // doesn't stop the rest of the categories.
                                        var urlPath = new Uri("media/product_" + responseCategories.categorias[line].id.Trim() + ".png", UriKind.Relative);
                                        if (Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains("QuaneVel.Resources.product_" + responseCategories.categorias[line].id.Trim() + ".png"))
                                        {
                                            BitmapImage bitmap = new BitmapImage(urlPath);
                                            Console.WriteLine("URI " + bitmap);
                                            Image image = new Image();
                                            image.Source = bitmap;
                                            image.Stretch = Stretch.Fill;
                                            image.MaxWidth = 56;
                                            image.MaxHeight = 55;
                                            category.Content = image;

                                        }
                                        else
                                        {
                                            Console.WriteLine("not image in list ");
                                            Console.WriteLine("Setting label to button categories NI " + responseCategories.categorias[line].descripcion);
                                            // The text fallback puts each word on its own line: "A
                                            // B C" becomes "A\r\nB\r\nC". Wrapping handles a
                                            // single word too wide for the button.
                                            category.Content = new TextBlock() {Text = responseCategories.categorias[line].descripcion.Replace(" ","\r\n"), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center };
                                        }
                                    }
                                    catch (DirectoryNotFoundException ex)
                                    {
                                        Console.WriteLine("Exception in image " + ex);
                                        Console.WriteLine("Setting label to button categories " + responseCategories.categorias[line].descripcion);
                                        category.Content = new TextBlock() {Text = responseCategories.categorias[line].descripcion.Replace(" ", "\r\n"), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center };
                                    }catch(Exception ex)
                                    {
                                        Console.WriteLine("Exception in  " + ex);
                                        Console.WriteLine("Setting label to button categories EX " + responseCategories.categorias[line].descripcion);
                                        category.Content = new TextBlock() { Text = responseCategories.categorias[line].descripcion.Replace(" ", "\r\n"), TextWrapping = TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Center };
                                    }
                                    category.Uid = responseCategories.categorias[line].descripcion;
                                    category.Click += new RoutedEventHandler(dynamicCategoriesPackageButton_Click);
                                    Grid.SetRow(category, j);
                                    Grid.SetColumn(category, i);
                                    gridCategories.Children.Add(category);
                                    // Set after Content is assigned. A TextBlock inside the button
                                    // inherits this font size.
                                    category.FontSize = 11;

                                    Console.WriteLine("Button " + responseCategories.categorias[line].descripcion + " Added");

                                    // Same five-per-row placement as in getPackageProducts.
                                    if (line == 4)
                                    {
                                        j++;
                                        i = 0;
                                        Console.WriteLine("Reset X first time");
                                    }
                                    else if (line == 9)
                                    {
                                        j++;
                                        i = 0;
                                        Console.WriteLine("Reset X second time");
                                    }
                                    else
                                    {
                                        i++;
                                    }


                                }
                            }
                            else
                            {
                                MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("No hay categorías para el producto seleccionado", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else
                {
                    MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                PanelLoading = false;

            }
        }


        /// <summary>
        /// Fetches the available balance and shows the cash-in amount in labelSaldo as currency. A
        /// non-zero code or a null payload is passed over without a message and keeps the old
        /// label; only exceptions are reported. Its finally block calls getPackageProducts, so
        /// every balance refresh also rebuilds the package provider buttons.
        /// </summary>
        private void getBalance(object sender, RoutedEventArgs e)
        {
            try
            {
                PanelLoading = true;
                loadingPanel.txtMessage.Text = "Obteniendo Información";
                loadingPanel.txtSubMessage.Text = "Cargando saldo ...";
                ResponseDTO response;
                RequestGetBalanceDTO requestBalance = new RequestGetBalanceDTO();
                ResponseGetBalanceDTO responseBalance = null;
                requestBalance.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                requestBalance.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                requestBalance.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                response = commonsClient.getBalance(requestBalance);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                         responseBalance = (ResponseGetBalanceDTO)response.responseData;
                         if (responseBalance != null)
                         {
                            // Convert.ToDecimal turns cupoDisponibleCashIn into a decimal, and "C"
                            // formats it with the current culture's currency symbol, separators
                            // and decimals.
                            decimal valorCash = Convert.ToDecimal(responseBalance.cupoDisponibleCashIn);
                            Console.WriteLine("Saldo cashin " + valorCash.ToString("C"));
                            Console.WriteLine("Saldo cashout " + responseBalance.cupoDisponibleCashOut);
                            labelSaldo.Content = valorCash.ToString("C");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                PanelLoading = false;
                getPackageProducts(null,null);
            }
        }

        /// <summary>
        /// Searches the type "9" product list for product "034". When found, it stores that
        /// product's number and amount for rechargeButton_Click and enables the assistance
        /// checkbox. Its finally block starts getBalance, the next loading step.
        /// </summary>
        private void getAssistanceProducts(object sender, RoutedEventArgs e)
        {
            try
            {
                PanelLoading = true;
                loadingPanel.txtMessage.Text = "Obteniendo Información";
                loadingPanel.txtSubMessage.Text = "Cargando asistencia ...";
                ResponseDTO response;
                GetProductsRequestDTO requestAssistance = new GetProductsRequestDTO();
                requestAssistance.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                requestAssistance.tipo = "9";
                requestAssistance.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                requestAssistance.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                GetProductsResponseDTO responseAssistance;
                response = carriersClient.getAssistanceProducts(requestAssistance);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                        responseAssistance = (GetProductsResponseDTO)response.responseData;
                        Console.WriteLine("Products Assistance --> " + responseAssistance.products);
                        if (responseAssistance.products != null && responseAssistance.products.Count > 0)
                        {
                            // The loop stops at the first match, so the checkbox ends up enabled
                            // when "034" is in the list and disabled when the list holds only
                            // other products. An empty list leaves the checkbox as it was and
                            // shows the server message.
                            for (int i = 0; i < responseAssistance.products.Count; i++)
                            {
                               if (responseAssistance.products[i].productNumber.Equals("034"))
                               {
                                    assistanceProductNumber = responseAssistance.products[i].productNumber;
                                    // Unlike the typed recharge amount, valor keeps any dots, and
                                    // only "00" is appended: "3000" becomes "300000".
                                    assistanceProductAmount = responseAssistance.products[i].valor + "00";
                                    asistencia.IsEnabled = true;
                                    break;
                                } else
                                {
                                    asistencia.IsEnabled = false;
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else
                {
                    MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                PanelLoading = false;
                getBalance(null, null);
            }
        }

        /// <summary>
        /// Shows the loading panel and hands the loading work to a DispatcherTimer, so it starts
        /// from a timer tick after Loaded has returned rather than inside it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PanelLoading = true;
            loadingPanel.txtMessage.Text = "Obteniendo Información";
            loadingPanel.txtSubMessage.Text = "Cargando operadores ...";
            timer = new DispatcherTimer();
            // Interval of one millisecond between ticks.
            timer.Interval = TimeSpan.FromMilliseconds(1);
            // Attach the handler to elapsed event.
            timer.Tick += new EventHandler(timer_Tick);
            // Start the timer.
            timer.Start();
        }


        /// <summary>
        /// The timer is stopped on the fifth tick before getRechargeProducts runs, so no later tick
        /// starts the loading chain again.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            Console.WriteLine("Contador -----> " + cont);
            cont++;
            if (cont >= 5)
            {
                // Stop the timer.
                timer.Stop();
                getRechargeProducts(null, null);
            }
        }

        /// <summary>
        /// Allows text made only of digits, dots and hyphens. "12.5" and "-" pass, and "1a" fails.
        /// An empty string has no match and passes.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Setting Handled keeps the rejected typed text out of the box.
        /// </summary>
        private void msisdn_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void amount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // An amount takes no minus sign.
            e.Handled = !IsTextAllowed(e.Text) || e.Text.Contains("-");
        }

        /// <summary>
        /// Limits the typed sale password to digits, dots and hyphens.
        /// </summary>
        private void password_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Opens the Configuration window as a modal dialog, centred on this one. ShowDialog
        /// returns only when that window closes.
        /// </summary>
        private void buttonConfiguraciones_Click(object sender, RoutedEventArgs e)
        {
            var configurations = new Configuration() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            configurations.ShowDialog();
        }

        /// <summary>
        /// Returns true for 48 through 57 inclusive, and for 8 and 46. For example, 47 and 58 give
        /// false.
        /// </summary>
        bool IsNumeric(int Val)
        {
            if ((Val >= 48 && Val <= 57) || Val == 8 || Val == 46)
                return true;
            else
                return false;
        }

        private void cleanButtonPackage_Click(object sender, RoutedEventArgs e)
        {
            cleanFieldOnPackagesSection();


        }

        /// <summary>
        /// Resets the packages tab: the package list, the labels, the number, the password, the
        /// category buttons and the stored choices. The provider buttons stay. Exceptions are only
        /// logged, so a failure partway leaves the rest of the fields as they were.
        /// </summary>
        private void cleanFieldOnPackagesSection()
        {
            try
            {
                // ItemsSource must be null before Items.Clear, because WPF won't change Items
                // while an ItemsSource is in use.
                comboBoxPackages.ItemsSource = null;
                comboBoxPackages.Items.Clear();
                labelPackageCarrier.Content = string.Empty;
                labelPackageCategorie.Content = string.Empty;
                labelPackagePromotion.Content = string.Empty;
                msisdnPackage.Text = string.Empty;
                passwordPackage.Clear();
                gridCategories.Children.Clear();
                // The provider, category and package chosen go with the labels that showed them.
                carrierPackageSelected = "00";
                categoriePackageSelected = "00";
                packageSelected = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception clean fields ---> XXX " + ex);
            }

        }

        /// <summary>
        /// The promotion label is cleared first, so it doesn't keep an earlier package's offer.
        /// When promocionactiva trims to "1", the label shows cantidadpromo and obsequiospromo in
        /// red; "2" and "1" give "2 X 1". When ItemsSource is cleared, SelectedItem is null and
        /// this update is skipped, so cleanFieldOnPackagesSection resets packageSelected itself.
        /// </summary>
        private void comboBoxPackages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            labelPackagePromotion.Content = string.Empty;
            if (comboBoxPackages.SelectedItem != null)
            {
                packageSelected = (PaqueteDTO)comboBoxPackages.SelectedItem;
                Console.WriteLine("Package selected " + packageSelected + (packageSelected.descripcion == null ? "null" : packageSelected.descripcion));
                
                if (packageSelected != null )
                {
                    if (packageSelected.promocionactiva != null)
                    {
                        if (packageSelected.promocionactiva.Trim().Equals("1"))
                        {
                            labelPackagePromotion.Content = packageSelected.cantidadpromo + " X " + packageSelected.obsequiospromo;
                            labelPackagePromotion.Foreground = new SolidColorBrush(Colors.Red);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Validates the package form in this order: provider, category, package, number, password,
        /// length. It then sends the sale. Unlike rechargeButton_Click, it shows no loading panel
        /// and doesn't refresh the balance afterwards.
        /// </summary>
        private void rechargeButtonPackage_Click(object sender, RoutedEventArgs e)
        {
            ResponseDTO response;
            // Empty text counts as no choice, as does "00".
            if (carrierPackageSelected.Equals("00") || carrierPackageSelected.Equals(""))
            {
                MessageBox.Show("Debe seleccionar un operador", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }else if (categoriePackageSelected.Equals("00") || categoriePackageSelected.Equals(""))
            {
                MessageBox.Show("Debe seleccionar una categoría de paquete", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (packageSelected == null || packageSelected.id == null || packageSelected.id.Trim().Equals("00"))
            {
                MessageBox.Show("Debe seleccionar un paquete", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (string.IsNullOrEmpty(msisdnPackage.Text))
            {
                MessageBox.Show("Debe ingresar el número celular a recargar", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (string.IsNullOrEmpty(passwordPackage.Password))
            {
                MessageBox.Show("Debe ingresar la clave de venta", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (msisdnPackage.Text.Trim().Length < 10)
            {
                MessageBox.Show("Número a recargar debe estar entre 10 y 12 dígitos.", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {

                PackageRequestDTO packageRequest = new PackageRequestDTO();
                packageRequest.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                // valor loses its dots and gains two zeros, as in the recharge tab: "10.000"
                // becomes "10000" and then "1000000".
                packageRequest.amount = packageSelected.valor.Replace(".","") + "00";
                packageRequest.msisdn = msisdnPackage.Text.Trim();
                // The password is sent as typed, without the Trim used for recharges.
                packageRequest.password = passwordPackage.Password;
                packageRequest.productNumber = packageSelected.id.Trim();
                packageRequest.comercioId = AESExchange.decryptData(Properties.Settings.Default.comercioId);
                packageRequest.puntoDeVentaId = AESExchange.decryptData(Properties.Settings.Default.puntodeventaId);
                response = packageClient.makePackage(packageRequest);
                if (response != null)
                {
                    if (response.responseCode == 0)
                    {
                        responsePackageDTO = (PackageResponseDTO)response.responseData;
                        if (responsePackageDTO != null)
                        {
                            if (responsePackageDTO.state)
                            {
                                MessageBox.Show("Paquete exitosa # " + responsePackageDTO.transactionID, "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                // A non-blank server message gets a second box, shown after the
                                // transaction number.
                                if(responsePackageDTO.message != null && !responsePackageDTO.message.Trim().Equals("")){
                                    MessageBox.Show(responsePackageDTO.message ?? "", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                
                                // The report uses "8", the same type sent when loading packages.
                                // The form is then cleared, including the provider and category
                                // choices, so the next sale starts from the provider buttons.
                                getReportLastTransaction("8");
                                cleanFieldOnPackagesSection();
                            }
                            else
                            {
                                MessageBox.Show(responsePackageDTO.message, "Información", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error recibiendo respuesta", "Información", MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                    }
                    else
                    {
                        MessageBox.Show(response.responseMessage, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("No hubo respuesta del servidor", "Información", MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
        }

        /// <summary>
        /// Loads the latest transactions of the given product type into
        /// dataGridUltimasTransacciones, rewriting each row's date and status for display.
        /// responseCode isn't checked here; the payload is used whenever one is present. An empty
        /// list leaves whatever the grid showed before.
        /// </summary>
        public void getReportLastTransaction(String prodType)
        {
            try
            {
                PanelLoading = true;
                loadingPanel.txtMessage.Text = "Obteniendo Información";
                loadingPanel.txtSubMessage.Text = "Cargando reporte ...";
                ResponseDTO response;
                RequestReportsDTO requestReports = new RequestReportsDTO();
                requestReports.terminalId = AESExchange.decryptData(Properties.Settings.Default.terminalId);
                requestReports.productNumber = prodType;
                ReportsResponseDTO responseReports = null;
                response = reportsClient.getLastTransactionsByType(requestReports);
                if (response != null)
                {
                    responseReports = (ReportsResponseDTO)response.responseData;
                    if (responseReports != null)
                    {
                        if (responseReports.reportes.Count > 0)
                        {
                            for (int i = 0; i < responseReports.reportes.Count; i++)
                            {
                                // fecha is parsed with the current culture and rewritten as
                                // day-month-year without leading zeros, so day 7 of month 3
                                // becomes "7-3-" followed by the year. Text that doesn't parse
                                // throws and ends in the catch before the grid is bound, so the
                                // grid keeps its earlier rows.
                                DateTime dateTimeTrans = Convert.ToDateTime(responseReports.reportes[i].fecha);
                                responseReports.reportes[i].fecha = dateTimeTrans.Day + "-" + dateTimeTrans.Month + "-" + dateTimeTrans.Year;
                                // Status "1" becomes "EXITOSA", and any other value becomes
                                // "FALLIDA".
                                if (responseReports.reportes[i].estado.Equals("1"))
                                {
                                    responseReports.reportes[i].estado = "EXITOSA";
                                }
                                else
                                {
                                    responseReports.reportes[i].estado = "FALLIDA";
                                }
                            }
                            dataGridUltimasTransacciones.ItemsSource = responseReports.reportes;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show("Error " + ex.Message, "Información", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                PanelLoading = false;

            }
        }

        /// <summary>
        /// SelectionChanged also bubbles up from the combo box and grid inside the tabs. Checking
        /// OriginalSource keeps those events from resetting the forms. Entering a tab clears the
        /// other tab's form and loads the report for this tab's product type.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!(args.OriginalSource is TabControl))
            {
                return;
            }
            Console.WriteLine("Selection changed on tab item ");
            if (tabItemRecargas != null && tabItemRecargas.IsSelected)
            {
                cleanFieldOnPackagesSection();
                getReportLastTransaction("1");
            }else if(tabItemPackages != null && tabItemPackages.IsSelected)
            {
                cleanFields();
                getReportLastTransaction("8");
            }
        }
    }
}
