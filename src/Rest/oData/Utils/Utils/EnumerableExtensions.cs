namespace PrivaTo.Rest.oData.Utils.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Exists for any sequence (arrays, JArray), as List&lt;T&gt;.Exists is for lists: the inbox serializer and the
    /// permission check of the workflow services call it on a JArray and on an array.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static bool Exists<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Any(predicate);
        }
    }
}
