/*
 * Talks to the broker service for shared operations: the dynamic key exchange, login, balance
 * lookup and a generic signed call. dynamicKeyExchange aborts the current service client, creates
 * a new one, and replaces the header and body fields. Any method that runs the exchange first
 * therefore sends its own request on that new client and fills that new header. login, getBalance
 * and executeProcess all call dynamicKeyExchange before filling the header, and continue only on
 * responseCode 0. Every method catches all exceptions and reports them as -1 "Process Bad", with
 * the exception as responseData.
 */
using QuaneVel.Dto;
using QuaneVel.ProductionBrokerServiceReference;
using QuaneVel.Security;
using QuaneVel.Util;
using System;
using System.Globalization;
using System.Web.Script.Serialization;

namespace QuaneVel.Http
{
    /// <summary>
    /// Methods of one instance share these fields one after another. CarriersClient creates a new
    /// instance for each of its calls.
    /// </summary>
    class CommonsClient
    {
        /// <summary>
        /// These are replaced on every key exchange, so the objects created here are used only
        /// until the first exchange.
        /// </summary>
        bwsData bdata = new bwsData();
        header header = new header();
        BWServiceClient bwServiceClient = new BWServiceClient();
        ResponseDTO responseDKEProcess;
        ResponseDTO responseLoginProcess;
        /// <summary>
        /// Holds the last parsed balance. Each successful getBalance replaces it.
        /// </summary>
        ResponseGetBalanceDTO balance = null;
        ResponseDTO responseGetBalanceProcess;
        bwsResponse bwsResponseClient;
        DynamicKeyExchangeRequestDTO dynamicKeyExchangeDtoRequest;
        string json;
        string jsonForDKE;
        /// <summary>
        /// Holds the signature of the latest exchange. It is logged and copied into the header.
        /// </summary>
        string dkeSign;
        string loginSign;
        string getBalanceSign;

        /// <summary>
        /// Encrypts the given JSON through AESExchange and sends it under process id 100102 as a
        /// JSON_AES body, signed over the encrypted text. On success, responseData holds the raw
        /// response string, undecrypted, and no responseMessage is set.
        /// </summary>
        public ResponseDTO dynamicKeyExchange(string jsonDKE)
        {
            responseDKEProcess = new ResponseDTO();
            try
            {
                // Abort closes the previous client at once, even a faulted one, and a new client
                // takes its place. Callers' later erouted calls run on this new client.
                bwServiceClient.Abort();
                bwServiceClient = new BWServiceClient();
                Console.WriteLine("BROKER URL " + bwServiceClient.Endpoint.Address);

                bdata = new bwsData();

                // A new header replaces any the caller already created, so callers must fill
                // header fields after this method returns.
                header = new header();
                header.user = "serviceUser";
                header.password = "<BROKER_PASSWORD_PLACEHOLDER>";
                header.version = bwsVersion.V1_1;
                header.token = "AABBCC";
                header.serial = FingerPrint.Value();
                header.trace = "9CC7";
                DateTime date = DateTime.Now;
                header.localdate = date;
                header.processid = "100102";
                Console.WriteLine("PROCESS " + header.processid);

                // Non-null input is encrypted and sent as JSON_AES, and the signature covers the
                // encrypted text rather than the plain JSON.
                if (jsonDKE != null)
                {
                    bdata.type = bwsDataType.JSON_AES;
                    bdata.data = AESExchange.getEncryptedData(jsonDKE);
                    dkeSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "100102", bdata.data);
                }
                else
                {
                    // With null input, the body is sent as plain JSON with null data and signed
                    // over null.
                    bdata.type = bwsDataType.JSON;
                    bdata.data = jsonDKE;
                    dkeSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "100102", jsonDKE);
                }
                Console.WriteLine("DKE SIGN " + dkeSign);
                header.sign = dkeSign;

                // The body and signature are sent with process id 100102 in the header.
                bwsResponseClient = bwServiceClient.erouted(header, bdata);

                // The answer itself isn't null-checked, so a null bwsResponse throws here and is
                // reported as "Process Bad".
                if (bwsResponseClient.data != null)
                {
                    responseDKEProcess.responseCode = 0;
                    // Callers shown here test only responseCode, and they log this raw value.
                    responseDKEProcess.responseData = bwsResponseClient.data;
                    Console.WriteLine("Response data on dke " + bwsResponseClient.data);
                }
                else
                {
                    responseDKEProcess.responseCode = -1;
                    responseDKEProcess.responseMessage = "Process Executed No Data Response dke " ;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                responseDKEProcess.responseCode = -1;
                responseDKEProcess.responseMessage = "Process Bad";
                responseDKEProcess.responseData = e;
            }
            return responseDKEProcess;
        }

        /// <summary>
        /// Runs the key exchange, then sends the serialized RequestLoginDTO as an encrypted
        /// JSON_AES body under process id 100042. Returns the decrypted response string, not a
        /// parsed DTO.
        /// </summary>
        public ResponseDTO login(RequestLoginDTO dto)
        {
            responseLoginProcess = new ResponseDTO();

            try
            {
                // The client is aborted here and again inside dynamicKeyExchange. Login runs on
                // the client the exchange creates.
                bwServiceClient.Abort();
                bwServiceClient = new BWServiceClient();

                bdata = new bwsData();
                // This header is replaced inside dynamicKeyExchange, so the fields filled below
                // land on the exchange's header object and overwrite all of its values.
                header = new header();

                dynamicKeyExchangeDtoRequest = new DynamicKeyExchangeRequestDTO();
                dynamicKeyExchangeDtoRequest.llaveAES = "<AES_KEY_PLACEHOLDER>";
                jsonForDKE = new JavaScriptSerializer().Serialize(dynamicKeyExchangeDtoRequest);

                // Called without a null test on jsonForDKE. Its result is checked on the next
                // line.
                responseDKEProcess = dynamicKeyExchange(jsonForDKE);

                if (responseDKEProcess != null && responseDKEProcess.responseCode == 0)
                {
                    Console.WriteLine("A: " + responseDKEProcess.responseData);

                    header.user = "serviceUser";
                    header.password = "<BROKER_PASSWORD_PLACEHOLDER>";
                    header.version = bwsVersion.V1_1;
                    header.token = "AABBCC";
                    header.serial = FingerPrint.Value();
                    header.trace = "9CC7";
                    DateTime date = DateTime.Now;
                    header.localdate = date;
                    header.processid = "100042";
                    Console.WriteLine("PROCESS " + header.processid);

                    // Reset per call. json stays null when dto is null and is passed to
                    // getEncryptedData as is.
                    json = null;
                    if (dto != null)
                    {
                        json = new JavaScriptSerializer().Serialize(dto);
                    }

                    bdata.type = bwsDataType.JSON_AES;
                    bdata.data = AESExchange.getEncryptedData(json);
                    // Signed over the encrypted body, the same way dynamicKeyExchange signs.
                    loginSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "100042", bdata.data);

                    header.sign = loginSign;
                    Console.WriteLine("Pre excecute erouted");
                    bwsResponseClient = bwServiceClient.erouted(header, bdata);

                    if (bwsResponseClient.data != null)
                    {
                        responseLoginProcess.responseCode = 0;
                        responseLoginProcess.responseMessage = "Process Ok";

                        // The body type is always JSON_AES here, so the answer is always
                        // decrypted.
                        if(bdata.type==bwsDataType.JSON_AES)
                        {
                            responseLoginProcess.responseData = AESExchange.getDecryptedData(bwsResponseClient.data);
                        }else
                        {
                            responseLoginProcess.responseData = bwsResponseClient.data;
                        }

                    }
                    else
                    {
                        responseLoginProcess.responseCode = -1;
                        responseLoginProcess.responseMessage = "Process Executed No Data Response";
                    }
                }
                else
                {
                    // Responses with a nonzero exchange code never reach the login request.
                    responseLoginProcess.responseCode = -1;
                    responseLoginProcess.responseMessage = "Error No Dynamic Key Exchange";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                responseLoginProcess.responseCode = -1;
                responseLoginProcess.responseMessage = "Process Bad";
                responseLoginProcess.responseData = e;
            }
            return responseLoginProcess;
        }


        /// <summary>
        /// Follows the same steps as CarriersClient's product methods, but all within this
        /// instance: exchange, process id 202004, a plain JSON body, and a response parsed into
        /// ResponseGetBalanceDTO.
        /// </summary>
        public ResponseDTO getBalance(RequestGetBalanceDTO dto)
        {
            responseGetBalanceProcess = new ResponseDTO();

            try
            {
                dynamicKeyExchangeDtoRequest = new DynamicKeyExchangeRequestDTO();
                dynamicKeyExchangeDtoRequest.llaveAES = "<AES_KEY_PLACEHOLDER>";
                jsonForDKE = new JavaScriptSerializer().Serialize(dynamicKeyExchangeDtoRequest);

                if (jsonForDKE != null)
                {
                    // Called on this instance, so the header and client used below are the ones
                    // the exchange just created.
                    responseDKEProcess = dynamicKeyExchange(jsonForDKE);
                    Console.WriteLine("Json DKE " + responseDKEProcess.responseCode);
                }

                if (responseDKEProcess != null && responseDKEProcess.responseCode == 0)
                {
                    Console.WriteLine("A: " + responseDKEProcess.responseData);

                    header.user = "serviceUser";
                    header.password = "<BROKER_PASSWORD_PLACEHOLDER>";
                    header.version = bwsVersion.V1_1;
                    header.token = "AABBCC";
                    header.serial = FingerPrint.Value();
                    header.trace = "9CC7";
                    DateTime date = DateTime.Now;
                    header.localdate = date;
                    header.processid = "202004";
                    Console.WriteLine("PROCESS " + header.processid);

                    bdata = new bwsData();
                    // Reset so that a null dto sends a null sign instead of a stale one.
                    getBalanceSign = null;
                    if (dto != null)
                    {
                        json = new JavaScriptSerializer().Serialize(dto);

                        if ("JSON".Equals("JSON_AES"))
                        {
                            bdata.type = bwsDataType.JSON_AES;
                            bdata.data = json;
                            getBalanceSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202004", AESExchange.getEncryptedData(json));
                        }
                        else
                        {
                            bdata.type = bwsDataType.JSON;
                            bdata.data = json;
                            // Signed over the plain JSON body, the formatted day, "serviceUser"
                            // and "202004".
                            getBalanceSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202004", json);
                        }
                    }
                    Console.WriteLine("DATA " + bdata.data);
                    Console.WriteLine("Sign for get balance " + getBalanceSign);
                    header.sign = getBalanceSign;
                    Console.WriteLine("Pre excecute erouted");
                    // Runs on the client that dynamicKeyExchange created.
                    bwsResponseClient = bwServiceClient.erouted(header, bdata);
                    Console.WriteLine("Pos excecute erouted " + bwsResponseClient?.data);

                    if (bwsResponseClient != null && bwsResponseClient.data != null)
                    {
                        responseGetBalanceProcess.responseCode = 0;
                        responseGetBalanceProcess.responseMessage = "Process Ok";

                        if (bdata.type.Equals(bwsDataType.JSON_AES))
                        {
                            var balanceSerializer = new JavaScriptSerializer();
                            var decryptedResponse = AESExchange.getDecryptedData(bwsResponseClient.data);

                            ResponseGetBalanceDTO responseBalance = balanceSerializer.Deserialize<ResponseGetBalanceDTO>(decryptedResponse);

                            balance = responseBalance;
                            responseGetBalanceProcess.responseData = balance;
                            // A null parse result throws on state, and the catch changes the
                            // result to "Process Bad" even though code 0 was set.
                            Console.WriteLine("Balance ---> " + balance.state.ToString());
                        }
                        else
                        {
                            var balanceSerializer = new JavaScriptSerializer();
                            ResponseGetBalanceDTO responseBalance = balanceSerializer.Deserialize<ResponseGetBalanceDTO>(bwsResponseClient.data);

                            balance = responseBalance;
                            responseGetBalanceProcess.responseData = balance;
                            Console.WriteLine("Balance ---> " + balance.state.ToString());
                        }
                    }
                    else
                    {
                        responseGetBalanceProcess.responseCode = -1;
                        responseGetBalanceProcess.responseMessage = "Process Executed No Data Response";
                    }
                }
                else
                {
                    responseGetBalanceProcess.responseCode = -1;
                    responseGetBalanceProcess.responseMessage = "Error No Dynamic Key Exchange";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                responseGetBalanceProcess.responseCode = -1;
                responseGetBalanceProcess.responseMessage = "Process Bad";
                responseGetBalanceProcess.responseData = e;
            }
            return responseGetBalanceProcess;
        }

        /// <summary>
        /// One broker operation in the steps of CarriersClient's methods: key exchange, a header
        /// with the given processid, a signed JSON body, erouted, and the answer deserialized to T
        /// on responseData; responseCode -1 with the same messages otherwise.
        /// </summary>
        public ResponseDTO executeProcess<T>(string processid, object dto)
        {
            // A local result, unlike the other methods' fields, so each call's return value
            // doesn't depend on instance state.
            ResponseDTO responseProcess = new ResponseDTO();

            try
            {
                dynamicKeyExchangeDtoRequest = new DynamicKeyExchangeRequestDTO();
                dynamicKeyExchangeDtoRequest.llaveAES = "<AES_KEY_PLACEHOLDER>";
                jsonForDKE = new JavaScriptSerializer().Serialize(dynamicKeyExchangeDtoRequest);
                // Unlike getBalance, this call isn't guarded by a null test on jsonForDKE.
                responseDKEProcess = dynamicKeyExchange(jsonForDKE);

                if (responseDKEProcess != null && responseDKEProcess.responseCode == 0)
                {
                    // The header created by dynamicKeyExchange is replaced, so no field from the
                    // exchange carries over.
                    header = new header();
                    header.user = "serviceUser";
                    header.password = "<BROKER_PASSWORD_PLACEHOLDER>";
                    header.version = bwsVersion.V1_1;
                    header.token = "AABBCC";
                    header.serial = FingerPrint.Value();
                    header.trace = "9CC7";
                    header.localdate = DateTime.Now;
                    header.processid = processid;
                    Console.WriteLine("PROCESS " + header.processid);

                    bdata = new bwsData();
                    // The body is always plain JSON. The signature covers that exact text plus the
                    // given processid, so that processid must equal header.processid.
                    bdata.type = bwsDataType.JSON;
                    bdata.data = new JavaScriptSerializer().Serialize(dto);
                    // The signature date comes from header.localdate, so the header and the
                    // signature share a single instant.
                    header.sign = Hashers.getSha1FromRequest(header.localdate.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", processid, bdata.data);
                    bwsResponseClient = bwServiceClient.erouted(header, bdata);
                    Console.WriteLine("Pos excecute erouted " + bwsResponseClient?.data);

                    if (bwsResponseClient != null && bwsResponseClient.data != null)
                    {
                        responseProcess.responseCode = 0;
                        responseProcess.responseMessage = "Process Ok";
                        // Parsed straight into T with no field read afterwards. If deserialization
                        // yields null, the call still reports code 0 with null data.
                        responseProcess.responseData = new JavaScriptSerializer().Deserialize<T>(bwsResponseClient.data);
                    }
                    else
                    {
                        responseProcess.responseCode = -1;
                        responseProcess.responseMessage = "Process Executed No Data Response";
                    }
                }
                else
                {
                    responseProcess.responseCode = -1;
                    responseProcess.responseMessage = "Error No Dynamic Key Exchange";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                responseProcess.responseCode = -1;
                responseProcess.responseMessage = "Process Bad";
                // As elsewhere, the caught exception is returned in responseData.
                responseProcess.responseData = e;
            }
            return responseProcess;
        }

    }

}
