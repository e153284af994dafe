using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace PrivaTo.Rest.Controllers.ControllerUtil.Content
{
    /// <summary>
    /// Content for binary responses
    /// </summary>
    public class BinaryContent : HttpResponseMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="contentType">Type of the content.</param>
        public BinaryContent(byte[] content, string contentType)
        {
            // A null content array throws from ByteArrayContent.
            this.Content = new ByteArrayContent(content);
            this.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="filename">The filename.</param>
        public BinaryContent(byte[] content, string contentType, string filename)
            : this(content, contentType)
        {
            // Content is set by the chained constructor first. The filename is URL-encoded then
            // quoted, so spaces become '+': my report.xlsx is sent as "my+report.xlsx".
            this.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = string.Format("\"{0}\"", HttpUtility.UrlEncode(filename))
            };
        }
    }
}
