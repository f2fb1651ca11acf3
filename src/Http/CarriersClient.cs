/*
 * Fetches product catalogues from the broker service, each call making two round trips: a dynamic
 * key exchange through a fresh CommonsClient, then a signed erouted call on this instance's own
 * service client. The three public methods share one sequence and differ only in process id and
 * response type. Each fills the shared header, serializes the request DTO to JSON into bdata,
 * signs the day, user, process id and body, calls erouted and deserializes the answer. Every
 * outcome comes back wrapped in a ResponseDTO: responseCode 0 with the parsed DTO, or -1 with a
 * message, including for thrown exceptions.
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
    /// User, credentials and process ids are literals inside each method rather than settings. A
    /// change to any of them must be made in all three methods, and in the matching signature
    /// arguments as well.
    /// </summary>
    class CarriersClient
    {
        /// <summary>
        /// Each call replaces this with a new bwsData after the key exchange, so the object created
        /// here is only a default.
        /// </summary>
        bwsData bdata = new bwsData();
        /// <summary>
        /// Created once per instance and never replaced. Each call overwrites every header field,
        /// including sign, which ends up null when the request DTO is null.
        /// </summary>
        header header = new header();
        /// <summary>
        /// Created once per instance and used only for erouted. The key exchange runs through
        /// CommonsClient, which uses its own service client.
        /// </summary>
        BWServiceClient bwServiceClient = new BWServiceClient();
        /// <summary>
        /// Holds the last broker answer. The explicit null check after erouted turns a null answer
        /// into the "no data" result instead of an exception.
        /// </summary>
        bwsResponse bwsResponseClient;

        /// <summary>
        /// Shared by all three methods. Each call assigns a fresh object before using it, so a
        /// result returned earlier isn't altered by a later call on the same instance.
        /// </summary>
        ResponseDTO responseGetCarriers;
        /// <summary>
        /// Holds the key exchange result. Only a responseCode of 0 lets a method go on to the
        /// product request.
        /// </summary>
        ResponseDTO responseDKEProcess;
        string json;
        string jsonForDKE;
        DynamicKeyExchangeRequestDTO dynamicKeyExchangeDtoRequest;
        /// <summary>
        /// Reset to null at the start of each request, so a null dto sends a header with no
        /// signature.
        /// </summary>
        string carriersSign;
        /// <summary>
        /// Replaced by a new CommonsClient in every call, so no exchange state is reused between
        /// calls through this field.
        /// </summary>
        CommonsClient commonsClient;

        /// <summary>
        /// Requests recharge products under process id 202001 and parses the answer into
        /// GetProductsResponseDTO. The possible results are: 0 "Process Ok"; -1 "Error No Dynamic
        /// Key Exchange"; -1 "Process Executed No Data Response"; or -1 "Process Bad" with the
        /// caught exception as responseData.
        /// </summary>
        public ResponseDTO getRechargeProducts(GetProductsRequestDTO dto)
        {
            responseGetCarriers = new ResponseDTO();
            commonsClient = new CommonsClient();
            try
            {
                // The exchange request carries llaveAES and is serialized to JSON here.
                // dynamicKeyExchange then encrypts it before sending.
                dynamicKeyExchangeDtoRequest = new DynamicKeyExchangeRequestDTO();
                dynamicKeyExchangeDtoRequest.llaveAES = "<AES_KEY_PLACEHOLDER>";
                jsonForDKE = new JavaScriptSerializer().Serialize(dynamicKeyExchangeDtoRequest);
                if (jsonForDKE != null)
                {
                    // dynamicKeyExchange catches its own exceptions and always returns a
                    // ResponseDTO, so the log line below can read responseCode directly.
                    responseDKEProcess = commonsClient.dynamicKeyExchange(jsonForDKE);
                    Console.WriteLine("Json DKE " + responseDKEProcess.responseCode);
                }

                // Any nonzero code from the exchange, whether "no data" or an exception inside it,
                // skips the product request entirely.
                if (responseDKEProcess != null && responseDKEProcess.responseCode == 0)
                {
                    Console.WriteLine("A: " + responseDKEProcess.responseData);

                    // These are the same literals CommonsClient uses. User and process id also
                    // appear as literals in the signature call below, and the two sets must stay
                    // equal.
                    header.user = "serviceUser";
                    header.password = "<BROKER_PASSWORD_PLACEHOLDER>";
                    header.version = bwsVersion.V1_1;
                    header.token = "AABBCC";
                    header.serial = FingerPrint.Value();
                    header.trace = "9CC7";
                    // A single DateTime.Now value feeds both header.localdate and the signature
                    // date, so the two always name the same day, even across midnight.
                    DateTime date = DateTime.Now;
                    header.localdate = date;
                    header.processid = "202001";
                    Console.WriteLine("PROCESS " + header.processid);

                    // A new body per call. When dto is null nothing is written to it, and the
                    // request goes out with a null sign.
                    bdata = new bwsData();
                    carriersSign = null;
                    if (dto != null)
                    {
                        json = new JavaScriptSerializer().Serialize(dto);

                        if ("JSON".Equals("JSON_AES"))
                        {
                            bdata.type = bwsDataType.JSON_AES;
                            bdata.data = json;
                            carriersSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202001", AESExchange.getEncryptedData(json));
                        }
                        else
                        {
                            // The body is sent as plain JSON text. The signature covers exactly
                            // that text, the user, this method's process id, and the day formatted
                            // as ddMMyyyy under the invariant culture (two-digit day, two-digit
                            // month, four-digit year, no separators).
                            bdata.type = bwsDataType.JSON;
                            bdata.data = json;
                            carriersSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202001", json);
                        }
                    }
                    Console.WriteLine("DATA " + bdata.data);
                    Console.WriteLine("Sign for carriers " + carriersSign);
                    // Assigned only after the body is final, because the signature depends on the
                    // exact body text.
                    header.sign = carriersSign;
                    Console.WriteLine("Pre excecute erouted");
                    // A synchronous call on this instance's client with the header and body built
                    // above. Any exception thrown here lands in the catch below.
                    bwsResponseClient = bwServiceClient.erouted(header, bdata);
                    Console.WriteLine("Pos excecute erouted " + bwsResponseClient?.data);

                    // A null answer and an answer with null data both count as "no data".
                    if (bwsResponseClient != null && bwsResponseClient.data != null)
                    {
                        // Code 0 is set before parsing. If parsing, or the log line after it,
                        // throws, the catch overwrites the code with -1 and "Process Bad".
                        responseGetCarriers.responseCode = 0;
                        responseGetCarriers.responseMessage = "Process Ok";

                        // The answer is decrypted only when the request body type was JSON_AES;
                        // otherwise the data string is deserialized as is.
                        if (bdata.type.Equals(bwsDataType.JSON_AES))
                        {
                            var carriersSerializer = new JavaScriptSerializer();
                            var decryptedResponse = AESExchange.getDecryptedData(bwsResponseClient.data);

                            GetProductsResponseDTO responseCarriers = carriersSerializer.Deserialize<GetProductsResponseDTO>(decryptedResponse);

                            // The parsed DTO is also kept in the carriers field, which
                            // getAssistanceProducts writes as well.
                            carriers = responseCarriers;
                            responseGetCarriers.responseData = carriers;
                            // Reading state dereferences the DTO, so a null deserialization result
                            // throws here and the call reports "Process Bad".
                            Console.WriteLine("Carriers ---> " + carriers.state.ToString());
                        }
                        else
                        {
                            var carriersSerializer = new JavaScriptSerializer();
                            GetProductsResponseDTO responseCarriers = carriersSerializer.Deserialize<GetProductsResponseDTO>(bwsResponseClient.data);

                            carriers = responseCarriers;
                            responseGetCarriers.responseData = carriers;
                            Console.WriteLine("Carriers ---> " + carriers.state.ToString());
                        }
                    }
                    else
                    {
                        responseGetCarriers.responseCode = -1;
                        responseGetCarriers.responseMessage = "Process Executed No Data Response";
                    }
                }
                else
                {
                    responseGetCarriers.responseCode = -1;
                    responseGetCarriers.responseMessage = "Error No Dynamic Key Exchange";
                }
            }
            catch (Exception e)
            {
                // The exception is logged and also returned as responseData, so callers receive an
                // Exception object there instead of a DTO.
                Console.WriteLine(e);
                responseGetCarriers.responseCode = -1;
                responseGetCarriers.responseMessage = "Process Bad";
                responseGetCarriers.responseData = e;
            }
            return responseGetCarriers;
        }

        /// <summary>
        /// Latest result parsed by getRechargeProducts or getAssistanceProducts. Each successful
        /// call of either method replaces it.
        /// </summary>
        GetProductsResponseDTO carriers = null;

        /// <summary>
        /// Same steps as getRechargeProducts, but under process id 202238, parsing into
        /// GetPackageProductsResponseDTO and storing into packageCarriers.
        /// </summary>
        public ResponseDTO getPackageProducts(GetPackageProductsRequestDTO dto)
        {
            responseGetCarriers = new ResponseDTO();
            commonsClient = new CommonsClient();

            try
            {
                dynamicKeyExchangeDtoRequest = new DynamicKeyExchangeRequestDTO();
                dynamicKeyExchangeDtoRequest.llaveAES = "<AES_KEY_PLACEHOLDER>";
                jsonForDKE = new JavaScriptSerializer().Serialize(dynamicKeyExchangeDtoRequest);
                

                if (jsonForDKE != null)
                {
                    // Runs on the CommonsClient created at the start of this call, not on this
                    // class's service client.
                    responseDKEProcess = commonsClient.dynamicKeyExchange(jsonForDKE);
                    Console.WriteLine("Json DKE " + responseDKEProcess.responseCode);
                }

                // A failed or missing exchange stops here, before any header field is touched.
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
                    // This literal is repeated in the signature call below, and the two must
                    // change together.
                    header.processid = "202238";
                    Console.WriteLine("PROCESS " + header.processid);

                    bdata = new bwsData();
                    carriersSign = null;
                    if (dto != null)
                    {
                        json = new JavaScriptSerializer().Serialize(dto);

                        if ("JSON".Equals("JSON_AES"))
                        {
                            bdata.type = bwsDataType.JSON_AES;
                            bdata.data = json;
                            carriersSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202238", AESExchange.getEncryptedData(json));
                        }
                        else
                        {
                            bdata.type = bwsDataType.JSON;
                            bdata.data = json;
                            // Signed over the plain JSON that goes into bdata.data, so the broker
                            // can recompute the signature from the body it receives.
                            carriersSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202238", json);
                        }
                    }
                    Console.WriteLine("DATA " + bdata.data);
                    Console.WriteLine("Sign for package carriers " + carriersSign);
                    header.sign = carriersSign;
                    Console.WriteLine("Pre excecute erouted");
                    // erouted is called even when dto was null, with an empty body and a null
                    // sign.
                    bwsResponseClient = bwServiceClient.erouted(header, bdata);
                    Console.WriteLine("Pos excecute erouted " + bwsResponseClient?.data);

                    if (bwsResponseClient != null && bwsResponseClient.data != null)
                    {
                        responseGetCarriers.responseCode = 0;
                        responseGetCarriers.responseMessage = "Process Ok";

                        // Follows the body type set above, as in getRechargeProducts.
                        if (bdata.type.Equals(bwsDataType.JSON_AES))
                        {
                            var packageCarriersSerializer = new JavaScriptSerializer();
                            var decryptedResponse = AESExchange.getDecryptedData(bwsResponseClient.data);

                            GetPackageProductsResponseDTO responsePackageCarriers = packageCarriersSerializer.Deserialize<GetPackageProductsResponseDTO>(decryptedResponse);

                            // packageCarriers is written only by this method.
                            packageCarriers = responsePackageCarriers;
                            responseGetCarriers.responseData = packageCarriers;
                            // A null parse result throws on state here and becomes "Process Bad".
                            Console.WriteLine("Carriers ---> " + packageCarriers.state.ToString());
                        }
                        else
                        {
                            var packageCarriersSerializer = new JavaScriptSerializer();
                            GetPackageProductsResponseDTO responsePackageCarriers = packageCarriersSerializer.Deserialize<GetPackageProductsResponseDTO>(bwsResponseClient.data);

                            packageCarriers = responsePackageCarriers;
                            responseGetCarriers.responseData = packageCarriers;
                            Console.WriteLine("Carriers ---> " + packageCarriers.state.ToString());
                        }
                    }
                    else
                    {
                        responseGetCarriers.responseCode = -1;
                        responseGetCarriers.responseMessage = "Process Executed No Data Response";
                    }
                }
                else
                {
                    // Reached only when the exchange returned a nonzero code. responseData stays
                    // unset in this case.
                    responseGetCarriers.responseCode = -1;
                    responseGetCarriers.responseMessage = "Error No Dynamic Key Exchange";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                responseGetCarriers.responseCode = -1;
                responseGetCarriers.responseMessage = "Process Bad";
                // The exception object itself is returned as responseData.
                responseGetCarriers.responseData = e;
            }
            return responseGetCarriers;
        }

        /// <summary>
        /// Latest package result. Only a successful getPackageProducts replaces it.
        /// </summary>
        GetPackageProductsResponseDTO packageCarriers = null;

        /// <summary>
        /// Matches getRechargeProducts exactly: same process id 202001, same request and response
        /// types, and it writes the same carriers field. For the same dto, both methods send the
        /// same broker request.
        /// </summary>
        public ResponseDTO getAssistanceProducts(GetProductsRequestDTO dto)
        {
            responseGetCarriers = new ResponseDTO();
            commonsClient = new CommonsClient();

            try
            {
                dynamicKeyExchangeDtoRequest = new DynamicKeyExchangeRequestDTO();
                dynamicKeyExchangeDtoRequest.llaveAES = "<AES_KEY_PLACEHOLDER>";
                jsonForDKE = new JavaScriptSerializer().Serialize(dynamicKeyExchangeDtoRequest);

                if (jsonForDKE != null)
                {
                    // The exchange runs on a new CommonsClient per call, as in the other two
                    // methods.
                    responseDKEProcess = commonsClient.dynamicKeyExchange(jsonForDKE);
                    Console.WriteLine("Json DKE " + responseDKEProcess.responseCode);
                }

                // Only responseCode 0 from the exchange lets the request proceed.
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
                    // This is the same process id that getRechargeProducts uses, and it is
                    // repeated in the signature below.
                    header.processid = "202001";
                    Console.WriteLine("PROCESS " + header.processid);

                    bdata = new bwsData();
                    carriersSign = null;
                    if (dto != null)
                    {
                        json = new JavaScriptSerializer().Serialize(dto);

                        if ("JSON".Equals("JSON_AES"))
                        {
                            bdata.type = bwsDataType.JSON_AES;
                            bdata.data = json;
                            carriersSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202001", AESExchange.getEncryptedData(json));
                        }
                        else
                        {
                            bdata.type = bwsDataType.JSON;
                            bdata.data = json;
                            // The signature inputs are the formatted day, "serviceUser", "202001"
                            // and the JSON body.
                            carriersSign = Hashers.getSha1FromRequest(date.ToString("ddMMyyyy", CultureInfo.InvariantCulture), "serviceUser", "202001", json);
                        }
                    }
                    Console.WriteLine("DATA " + bdata.data);
                    Console.WriteLine("Sign for carriers " + carriersSign);
                    header.sign = carriersSign;
                    Console.WriteLine("Pre excecute erouted");
                    // Sent on this instance's client with the header fields overwritten above.
                    bwsResponseClient = bwServiceClient.erouted(header, bdata);
                    Console.WriteLine("Pos excecute erouted " + bwsResponseClient?.data);

                    if (bwsResponseClient != null && bwsResponseClient.data != null)
                    {
                        responseGetCarriers.responseCode = 0;
                        responseGetCarriers.responseMessage = "Process Ok";

                        if (bdata.type.Equals(bwsDataType.JSON_AES))
                        {
                            var carriersSerializer = new JavaScriptSerializer();
                            var decryptedResponse = AESExchange.getDecryptedData(bwsResponseClient.data);

                            GetProductsResponseDTO responseCarriers = carriersSerializer.Deserialize<GetProductsResponseDTO>(decryptedResponse);

                            // Overwrites whatever getRechargeProducts stored in carriers.
                            carriers = responseCarriers;
                            responseGetCarriers.responseData = carriers;
                            Console.WriteLine("Carriers ---> " + carriers.state.ToString());
                        }
                        else
                        {
                            var carriersSerializer = new JavaScriptSerializer();
                            GetProductsResponseDTO responseCarriers = carriersSerializer.Deserialize<GetProductsResponseDTO>(bwsResponseClient.data);

                            carriers = responseCarriers;
                            responseGetCarriers.responseData = carriers;
                            // A null DTO throws here, and the catch reports "Process Bad".
                            Console.WriteLine("Carriers ---> " + carriers.state.ToString());
                        }
                    }
                    else
                    {
                        responseGetCarriers.responseCode = -1;
                        responseGetCarriers.responseMessage = "Process Executed No Data Response";
                    }
                }
                else
                {
                    responseGetCarriers.responseCode = -1;
                    // The exchange failed or returned a nonzero code, so no product request was
                    // made.
                    responseGetCarriers.responseMessage = "Error No Dynamic Key Exchange";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                responseGetCarriers.responseCode = -1;
                responseGetCarriers.responseMessage = "Process Bad";
                responseGetCarriers.responseData = e;
            }
            // Always returns a new ResponseDTO. Exceptions never leave this method.
            return responseGetCarriers;
        }

    }
}
