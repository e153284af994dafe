namespace PrivaTo.Rest.Configuration.Error {

    /// <summary>
    ///     Define the base error response object.
    /// </summary>
    public class CustomErrorResponse {

        /// <summary>
        ///     Gets or sets the status.
        /// </summary>
        /// <value>
        ///     The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        ///     Gets or sets the code.
        /// </summary>
        /// <value>
        ///     The code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        ///     Gets or sets the type of the exception.
        /// </summary>
        /// <value>
        ///     The type of the exception.
        /// </value>
        public string ExceptionType { get; set; }

        /// <summary>
        ///     Gets or sets the exception.
        /// </summary>
        /// <value>
        ///     The exception.
        /// </value>
        public object Exception { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CustomErrorResponse"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="code">The code.</param>
        /// <param name="type">The type.</param>
        /// <param name="exception">The exception.</param>
        public CustomErrorResponse(string status, string code, string type, object exception) {

            // Exception is kept as an object so callers can pass an already serialized payload, as
            // the CatalogQL error path does.
            this.Status = status;
            this.Code = code;
            this.ExceptionType = type;
            this.Exception = exception;
        }
    }
}
