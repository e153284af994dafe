namespace PrivaTo.Rest.Configuration.Error {

    /// <summary>
    ///     Define the base error response object.
    /// </summary>
    public class ErrorResponse {

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponse"/> class.
        /// </summary>
        public ErrorResponse() {
            // Defaults describe a generic workportal error; the handler overrides them only for
            // recognized exception types.
            this.Code = "error";
            this.Type = "WorkportalException";
            this.Status = "error";
        }

        /// <summary>
        ///     Gets or sets the code.
        /// </summary>
        /// <value>
        ///     The code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        ///     Gets or sets the type.
        /// </summary>
        /// <value>
        ///     The type.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        ///     Gets or sets the status.
        /// </summary>
        /// <value>
        ///     The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        ///     Gets or sets the message.
        /// </summary>
        /// <value>
        ///     The message.
        /// </value>
        public object Message { get; set; }
    }
}
