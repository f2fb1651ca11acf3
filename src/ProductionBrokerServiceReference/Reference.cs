using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace QuaneVel.ProductionBrokerServiceReference
{
    /// <summary>
    /// Client proxy of the broker web service: one SOAP operation, erouted(header, data), over
    /// basicHttpBinding. The endpoint is read from App.config.
    /// </summary>
    [DataContract(Namespace = "http://ws.broker/")]
    public enum bwsDataType
    {
        [EnumMember]
        JSON,
        [EnumMember]
        JSON_AES
    }

    [DataContract(Namespace = "http://ws.broker/")]
    public enum bwsVersion
    {
        [EnumMember]
        V1_1
    }

    [DataContract(Namespace = "http://ws.broker/")]
    public class header
    {
        [DataMember]
        public string user { get; set; }
        [DataMember]
        public string password { get; set; }
        [DataMember]
        public bwsVersion version { get; set; }
        [DataMember]
        public string token { get; set; }
        [DataMember]
        public string serial { get; set; }
        [DataMember]
        public string trace { get; set; }
        [DataMember]
        public DateTime localdate { get; set; }
        [DataMember]
        public string processid { get; set; }
        [DataMember]
        public string sign { get; set; }
    }

    [DataContract(Namespace = "http://ws.broker/")]
    public class bwsData
    {
        [DataMember]
        public bwsDataType type { get; set; }
        [DataMember]
        public string data { get; set; }
    }

    [DataContract(Namespace = "http://ws.broker/")]
    public class bwsResponse
    {
        [DataMember]
        public string data { get; set; }
    }

    [ServiceContract(Namespace = "http://ws.broker/")]
    public interface BWService
    {
        [OperationContract]
        [return: MessageParameter(Name = "return")]
        bwsResponse erouted(header header, bwsData data);
    }

    public class BWServiceClient : ClientBase<BWService>, BWService
    {
        /// <summary>
        /// Channel is the proxy that ClientBase builds from the endpoint. Calls go straight through
        /// it, so faults and timeouts reach the caller as exceptions.
        /// </summary>
        public bwsResponse erouted(header header, bwsData data)
        {
            return Channel.erouted(header, data);
        }
    }
}
