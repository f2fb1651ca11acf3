// Stand-in for the broker web service, which can't be had here. It answers the SOAP operation
// erouted(header, data) and the address echo of HttpUtils.getPublicIp, from the terminals and the
// catalogue in broker.json; balances and transactions live in memory and change with each sale.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using QuaneVel.Security;

namespace Broker
{
    public class BrokerServer
    {
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>();
        private readonly List<Transaction> transactions = new List<Transaction>();
        private Dictionary<string, object> catalogue;
        private List<Dictionary<string, object>> terminals;
        private HttpListener listener;
        private int nextTransactionID = 1000;

        private class Transaction
        {
            public Dictionary<string, object> terminal;
            public string tipo;
            public Dictionary<string, object> row;
        }

        /// <summary>
        /// Loads broker.json afresh and listens at the prefix, one request at a time.
        /// </summary>
        public void Start(string prefix)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "broker.json");
            catalogue = (Dictionary<string, object>)serializer.DeserializeObject(File.ReadAllText(file));
            terminals = ((object[])catalogue["terminals"]).Cast<Dictionary<string, object>>().ToList();
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            HttpListener serving = listener;
            new Thread(() => serve(serving)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve(HttpListener serving)
        {
            while (serving.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = serving.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string answer;
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.EndsWith("/ip"))
                {
                    answer = context.Request.RemoteEndPoint.Address.ToString();
                }
                else
                {
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        answer = soap(XDocument.Parse(reader.ReadToEnd()));
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Reads header and data by their local names and answers in the envelope the proxy reads:
        /// {operation}Response/return/data, with no data where the call is refused.
        /// </summary>
        private string soap(XDocument request)
        {
            XElement header = request.Descendants().First(e => e.Name.LocalName == "header");
            XElement operation = header.Parent;
            XElement body = operation.Elements().First(e => e.Name.LocalName == "data");
            Dictionary<string, string> fields = header.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            string type = body.Elements().First(e => e.Name.LocalName == "type").Value;
            string data = body.Elements().Where(e => e.Name.LocalName == "data").Select(e => e.Value).FirstOrDefault();

            string answer;
            try
            {
                answer = erouted(fields, type, data);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                answer = null;
            }

            XNamespace soapNs = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace member = header.Elements().First().Name.Namespace;
            XElement result = new XElement(operation.Name.Namespace + "return");
            if (answer != null)
            {
                result.Add(new XElement(member + "data", answer));
            }
            return new XElement(soapNs + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soapNs),
                new XElement(soapNs + "Body",
                    new XElement(operation.Name.Namespace + (operation.Name.LocalName + "Response"), result))).ToString(SaveOptions.DisableFormatting);
        }

        private string erouted(Dictionary<string, string> header, string type, string data)
        {
            // The sign holds the day of localdate, and a localdate more than a day away is refused.
            DateTime sent = DateTime.Parse(header["localdate"], CultureInfo.InvariantCulture);
            if (Math.Abs((DateTime.Now - sent).TotalDays) > 1 || Hashers.getSha1FromRequest(sent.ToString("ddMMyyyy"), header["user"], header["processid"], data) != header["sign"])
            {
                return null;
            }
            string llave = null;
            if (header["processid"] == "100102")
            {
                // The new key comes under the key that terminal and broker share, never as plain JSON.
                if (type != "JSON_AES")
                {
                    return null;
                }
                data = AESExchange.getDecryptedData(data);
            }
            else if (type == "JSON_AES")
            {
                if (!keys.TryGetValue(header["serial"], out llave))
                {
                    return null;
                }
                data = AESExchange.decrypt(data, llave);
            }
            Dictionary<string, object> request = (Dictionary<string, object>)serializer.DeserializeObject(data);
            object answer = process(header["processid"], header["serial"], request);
            if (answer == null)
            {
                return null;
            }
            string json = serializer.Serialize(answer);
            return llave == null ? json : AESExchange.encrypt(json, llave);
        }

        private object process(string processid, string serial, Dictionary<string, object> request)
        {
            switch (processid)
            {
                case "100102":
                    keys[serial] = text(request, "llaveAES");
                    return new { state = true, message = "Llave registrada" };
                case "100042":
                    return login(request);
                case "202004":
                    Dictionary<string, object> terminal = findTerminal(text(request, "terminalId"));
                    if (terminal == null)
                    {
                        return new { state = false };
                    }
                    return new { state = true, cupoDisponibleCashIn = pesos(terminal["saldo"]), cupoDisponibleCashOut = pesos(terminal["cupoCashOut"]) };
                case "202001":
                    object[] products = list("products", text(request, "tipo"));
                    return new { state = products.Length > 0, products = products };
                case "202238":
                    object[] providers = list("providers", text(request, "tipoProducto"));
                    return new { state = providers.Length > 0, products = providers };
                case "202239":
                    return new { categorias = list("categories", text(request, "proveedorId")) };
                case "202240":
                    return new { paquetes = list("packages", text(request, "categoriaId")) };
                case "202002":
                    return sale(request, "1", find(list("products", "1"), "productNumber", text(request, "productNumber")), "productName", false);
                case "202003":
                    return sale(request, "9", find(list("products", "9"), "productNumber", text(request, "productNumber")), "productName", true);
                case "202241":
                    object[] packages = ((Dictionary<string, object>)catalogue["packages"]).Values.Cast<object[]>().SelectMany(p => p).ToArray();
                    return sale(request, "8", find(packages, "id", text(request, "productNumber")), "descripcion", true);
                case "202005":
                    Dictionary<string, object> owner = findTerminal(text(request, "terminalId"));
                    return new
                    {
                        reportes = transactions.Where(t => t.terminal == owner && t.tipo == text(request, "productNumber"))
                            .Reverse().Take(10).Select(t => t.row).ToArray()
                    };
                default:
                    return null;
            }
        }

        private object login(Dictionary<string, object> request)
        {
            Dictionary<string, object> terminal = terminals.FirstOrDefault(t => text(t, "terminal") == text(request, "terminal"));
            if (terminal == null)
            {
                return new { state = false, message = "La terminal " + text(request, "terminal") + " no existe" };
            }
            if (text(terminal, "clave") != text(request, "clave"))
            {
                return new { state = false, message = "Contraseña incorrecta" };
            }
            Dictionary<string, object> profile = new Dictionary<string, object>((Dictionary<string, object>)terminal["profile"]);
            profile["ip"] = text(request, "ip");
            profile["state"] = true;
            profile["message"] = "Bienvenido " + profile["nombres"];
            return profile;
        }

        /// <summary>
        /// A sale of a known product: the amount comes in hundredths and, where the product has a
        /// fixed price, must be its valor. Every attempt is recorded, estado "1" when done and "0"
        /// when refused; a done one lowers the balance.
        /// </summary>
        private object sale(Dictionary<string, object> request, string tipo, Dictionary<string, object> product, string nameKey, bool fixedPrice)
        {
            Dictionary<string, object> terminal = findTerminal(text(request, "terminalId"));
            if (product == null || terminal == null)
            {
                return new { state = false, transactionID = "", message = product == null ? "El producto no existe" : "La terminal no existe" };
            }
            decimal amount = decimal.Parse(text(request, "amount"), CultureInfo.InvariantCulture) / 100;
            decimal saldo = Convert.ToDecimal(terminal["saldo"]);
            string refused = null;
            if (text(request, "password") != text(terminal, "claveVenta"))
            {
                refused = "Clave de venta incorrecta";
            }
            else if (amount <= 0 || (fixedPrice && amount != decimal.Parse(text(product, "valor").Replace(".", ""), CultureInfo.InvariantCulture)))
            {
                refused = "Monto no válido para el producto";
            }
            else if (amount > saldo)
            {
                refused = "Saldo insuficiente";
            }
            else
            {
                terminal["saldo"] = saldo - amount;
            }
            string transactionID = (nextTransactionID++).ToString();
            transactions.Add(new Transaction
            {
                terminal = terminal,
                tipo = tipo,
                row = new Dictionary<string, object>
                {
                    { "fecha", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
                    { "msisdn", text(request, "msisdn") },
                    { "valor", pesos(amount) },
                    { "producto", text(product, nameKey) },
                    { "transactionID", transactionID },
                    { "estado", refused == null ? "1" : "0" }
                }
            });
            return new { state = refused == null, transactionID = transactionID, message = refused ?? "Transacción exitosa" };
        }

        /// <summary>
        /// The clients name a terminal either by its terminal or by its terminalId.
        /// </summary>
        private Dictionary<string, object> findTerminal(string id)
        {
            return terminals.FirstOrDefault(t => text(t, "terminal") == id || text((Dictionary<string, object>)t["profile"], "terminalId") == id);
        }

        private object[] list(string section, string key)
        {
            object found;
            return ((Dictionary<string, object>)catalogue[section]).TryGetValue(key ?? "", out found) ? (object[])found : new object[0];
        }

        private static Dictionary<string, object> find(object[] items, string key, string value)
        {
            return items.Cast<Dictionary<string, object>>().FirstOrDefault(i => text(i, key) == value);
        }

        private static string text(Dictionary<string, object> values, string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }

        private static string pesos(object value)
        {
            return Convert.ToDecimal(value).ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
