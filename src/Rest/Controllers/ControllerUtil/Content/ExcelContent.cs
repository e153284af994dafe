namespace PrivaTo.Rest.Controllers.ControllerUtil.Content
{
    /// <summary>
    /// Content to be returned when the content is an EXCEL file (xlsx)
    /// </summary>
    public class ExcelContent : BinaryContent
    {
        /// <summary>
        /// The content type when the content is an EXCEL file (xlsx)
        /// </summary>
        private const string ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="filename">The filename.</param>
        public ExcelContent(byte[] content, string filename)
            : this(content, filename, ExcelContent.ContentType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelContent"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="contentType">Type of the content.</param>
        public ExcelContent(byte[] content, string filename, string contentType)
            : base(content, contentType, filename)
        {
        }
    }
}
