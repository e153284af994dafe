// Stand-in for the missing product library PrireNor.Web.Services.Rest.EntityHandler.Serializer: the
// entity handler's JSON (camel-case properties).
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.EntityHandler.Serializer
{
    public partial interface IJsonEntityHandlerSerializer
    {
        string Serialize(object value);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JsonEntityHandlerSerializer : IJsonEntityHandlerSerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }
    }
}
