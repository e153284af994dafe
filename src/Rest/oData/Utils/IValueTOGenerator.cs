using PrireNor.Render.JQuery.Model.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IValueTOGenerator
    {
        /// <summary>
        /// Turns a JArray of parameters into ValueTO entries for the entity given by entityId.
        /// </summary>
        List<ValueTO> Generate(Guid entityId, JArray parameters);
    }
}
