/*
 * Request body shape for api/Action/Execute: two Guids and a mapping string, filled by
 * JObject.ToObject.
 */
using System;

namespace PrivaTo.Rest.Controllers.Action.Model
{
    public class ActionParameters
    {
        public Guid ActionGuid { get; set; }
        public Guid GuidEntity { get; set; }
        public string Mapping { get; set; }
    }
}
