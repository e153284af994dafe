namespace PrivaTo.Rest.oData.Utils.Filters
{
    /// <summary>
    /// One filter term: field path, comparison type, value and the operator joining it to the next
    /// term. Brackets arrive as entries of their own with searchType "(" or ")".
    /// </summary>
    public class ParamVO
    {
        /// <summary>
        /// Gets or sets the logical operator.
        /// </summary>
        /// <value>
        /// The logical operator.
        /// </value>
        public string logicalOperator { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object value { get; set; }

        /// <summary>
        /// Gets or sets the xpath.
        /// </summary>
        /// <value>
        /// The xpath.
        /// </value>
        public string xpath { get; set; }

        /// <summary>
        /// Gets or sets the type of the search.
        /// </summary>
        /// <value>
        /// The type of the search.
        /// </value>
        public string searchType { get; set; }
    }
}
