/*
 * One action's reply: action type, Result, and the Tag copied from the request in multi-requests.
 */
using PrivaTo.Rest.Controllers.FormModeler.Logic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace PrivaTo.Rest.Controllers.FormModeler.Model
{
    public class BasResponse
    {
        /// <summary>
        /// Serialized as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public FormsModelerAction ActionType { get; set; }
        public Result Result { get; set; }
        public Guid Tag { get; set; }
    }
}
