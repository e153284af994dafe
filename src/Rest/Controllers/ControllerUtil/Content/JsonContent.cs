using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PrivaTo.Rest.Controllers.ControllerUtil.Content
{
    /// <summary>
    /// Content for JSON responses.
    /// </summary>
    public class JsonContent : HttpResponseMessage
    {
        /// <summary>
        /// Json media type.
        /// </summary>
        public const string DEFAULT_JSON_MEDIA_TYPE = "application/json";

        /// <summary>
        /// Html media type.
        /// </summary>
        public const string TEXT_HTML_MEDIA_TYPE = "text/html";

        /// <summary>
        /// Gets the original content.
        /// </summary>
        /// <value>
        /// The original content.
        /// </value>
        public string OriginalContent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        public JsonContent(string content)
        {
            // Only this constructor records OriginalContent, and it keeps the text before
            // whitespace replacement. The others leave it null.
            OriginalContent = content;
            var jsonString = RemoveNewLineCharacter(content);

            this.Content = new StringContent(jsonString);
            this.Content.Headers.ContentType = new MediaTypeHeaderValue(DEFAULT_JSON_MEDIA_TYPE)
            {
                CharSet = "utf-8"
            };
        }

        /// <summary>
        /// Same whitespace replacement, but under the given media type.
        /// </summary>
        public JsonContent(string content, string responseContentType)
        {
            var jsonString = RemoveNewLineCharacter(content);

            this.Content = new StringContent(jsonString);
            this.Content.Headers.ContentType = new MediaTypeHeaderValue(responseContentType)
            {
                CharSet = "utf-8"
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        public JsonContent(object content) : this(content.ToString())
        {
        }

        /// <summary>
        /// content.ToString() is what gets sent, so the object must render its own JSON. Null
        /// content throws.
        /// </summary>
        public JsonContent(object content, string responseContentType) : this(content.ToString(), responseContentType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        public JsonContent(JObject content, IContractResolver contractResolver = null, string responseContentType = DEFAULT_JSON_MEDIA_TYPE)
        {
            // The stream is not disposed here because StreamContent reads it later. leaveOpen
            // stops the writer from closing it.
            var stream = new MemoryStream();

            // UTF8Encoding(false) writes no byte order mark.
            using (var streamWriter = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true))
            using (var jsonWriter = new JsonTextWriter(streamWriter) { Formatting = Formatting.None })
            {
                var serializerSimple = new JsonSerializer { ContractResolver = contractResolver };
                                
                serializerSimple.Serialize(jsonWriter, content);
                jsonWriter.Flush();
            }

            // Rewind after writing, or the response body would be read from the end and be empty.
            stream.Seek(0, SeekOrigin.Begin);
            this.Content = new StreamContent(stream);
            this.Content.Headers.ContentType = new MediaTypeHeaderValue(responseContentType)
            {
                CharSet = "utf-8"
            };
        }

        /// <summary>
        /// Each CRLF, lone CR, LF or tab becomes one space. Escaped \n inside JSON strings is two
        /// plain characters and stays. For example, "{\r\n\t\"a\":1}" becomes "{  \"a\":1}".
        /// </summary>
        private string RemoveNewLineCharacter(string jsonString)
        {
            const string regexNewLines = @"\r\n?|\n|\t";
            var cleanJsonString = Regex.Replace(jsonString, regexNewLines, " ");
            return cleanJsonString;
        }
    }
}
