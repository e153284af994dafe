// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryHandler.Serializer: turns
// the query handler's results into the JSON the front end reads (camel-case properties, dates in the
// user's culture-free ISO form).
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PrireNor.Defs;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.QueryHandler.Serializer
{
    public partial interface IJsonQueryHandlerSerializer
    {
        string Serialize(object value);

        string Serialize(object value, ICredential credential);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JsonQueryHandlerSerializer : IJsonQueryHandlerSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DateFormatString = "yyyy-MM-ddTHH:mm:ss"
        };

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public string Serialize(object value, ICredential credential)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }
    }
}
