/*
 * Converts an object to a JToken with camel-cased property names. Every DateTime value, and every
 * string that parses exactly in the given format, is passed through a caller-supplied function
 * that produces the client-facing text. Other strings are written unchanged. When no format is
 * passed, DateTimeDefinitions.jsonDateTimeFormat is used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Prirenor.Metadata;
using PrireNor.Defs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace PrivaTo.Rest.Controllers.Util
{
    public class UserDateTimeSerializer
    {
        public static object Serialize(object objectToSerialize, Func<DateTime, string> serverDateToClientStringFunc, string inputStringFormat = null)
        {
            if (inputStringFormat == null)
            {
                inputStringFormat = DateTimeDefinitions.jsonDateTimeFormat;
            }
            var jsonSerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = new List<JsonConverter>
                {
                    new UserDateTimeConverter(serverDateToClientStringFunc, inputStringFormat)
                }
            };
            return JToken.FromObject(objectToSerialize, JsonSerializer.Create(jsonSerializerSettings));
        }
    

        /// <summary>
        /// CanConvert claims both string and DateTime, so every string property goes through
        /// WriteJson and is tested against the input format before it is written.
        /// </summary>
        private class UserDateTimeConverter : JsonConverter
        {
            private readonly Func<DateTime, string> _serverDateToClientStringFunc;
            private readonly string _inputStringFormat;
            public UserDateTimeConverter(Func<DateTime, string> serverDateToClientStringFunc, string inputStringFormat)
            {
                _serverDateToClientStringFunc = serverDateToClientStringFunc;
                _inputStringFormat = inputStringFormat;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value is DateTime)
                {
                    writer.WriteValue(_serverDateToClientStringFunc.Invoke((DateTime)value));
                }
                else if (value is string)
                {
                    DateTime dt;
                    // Parsing is exact and culture-invariant: a string whose separators, field
                    // order or field widths differ from the format fails here and falls to the
                    // branch that writes it back unchanged.
                    var isDate = DateTime.TryParseExact(string.Format("{0}", value), _inputStringFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt);
                    if (isDate)
                    {
                        writer.WriteValue(_serverDateToClientStringFunc.Invoke(dt));
                    }
                    else
                    {
                        writer.WriteValue(value);
                    }
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
            }

            /// <summary>
            /// With CanRead false, the serializer never calls ReadJson when deserializing, so this
            /// converter affects output only.
            /// </summary>
            public override bool CanRead => false;
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string) || objectType == typeof(DateTime);
            }
        }
    }
}
