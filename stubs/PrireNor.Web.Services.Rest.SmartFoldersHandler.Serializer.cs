// Stand-in for the missing product library PrireNor.Web.Services.Rest.SmartFoldersHandler.Serializer:
// the JSON of a user's smart folders.
using System.Collections.Generic;
using PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject;
using Prirenor.Injection.Attributes;
using Prirenor.UtilCommon.JSON;

namespace PrireNor.Web.Services.Rest.SmartFoldersHandler.Serializer
{
    public partial interface IJsonSmartFoldersHandlerSerializer
    {
        JSONObject Serialize(List<SmartFolderVO> smartFolders);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class JsonSmartFoldersHandlerSerializer : IJsonSmartFoldersHandlerSerializer
    {
        public JSONObject Serialize(List<SmartFolderVO> smartFolders)
        {
            var array = new JSONArray();
            foreach (var f in smartFolders)
            {
                array.put(new JSONObject().put("id", f.Id).put("idUser", f.IdUser).put("name", f.Name)
                    .put("idWfClass", f.IdWfClass).put("processName", f.ProcessName).put("filter", f.Filter));
            }
            return new JSONObject().put("smartFolders", array);
        }
    }
}
