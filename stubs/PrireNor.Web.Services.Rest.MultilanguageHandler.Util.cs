// Stand-in for the missing product library PrireNor.Web.Services.Rest.MultilanguageHandler.Util: list
// helpers of the multilanguage handler.
using System;
using System.Collections.Generic;
using Prirenor.UtilCommon.JSON;

namespace PrireNor.Web.Services.Rest.MultilanguageHandler.Util
{
    public partial class Utils
    {
        public List<string> JsonToList(JSONArray array)
        {
            var result = new List<string>();
            for (int i = 0; i < (array?.length() ?? 0); i++)
            {
                result.Add(Convert.ToString(array.get(i)));
            }
            return result;
        }

        public List<int> JsonToListInt(JSONArray array)
        {
            var result = new List<int>();
            for (int i = 0; i < (array?.length() ?? 0); i++)
            {
                result.Add(Convert.ToInt32(array.get(i)));
            }
            return result;
        }
    }
}
