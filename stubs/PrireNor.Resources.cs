// Stand-in for the missing product library PrireNor.Resources: resource errors carrying an error
// code, whose message can be written into JSON.
using System;
using Newtonsoft.Json;

namespace PrireNor.Resources
{
    public partial class CResourceException : Exception
    {
        public CResourceException(string codError, string message) : this(codError, message, null) { }

        public CResourceException(string codError, string message, Exception innerException) : base(message, innerException)
        {
            this.codError = codError;
        }

        public string codError { get; }

        /// <summary>The message escaped as the body of a JSON string (without the quotes).</summary>
        public string GetMessageEncodedJson()
        {
            var quoted = JsonConvert.ToString(Message ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
