// Stand-in for the missing product library PrireNor.PAL.BeanUtils: helpers that read the values an
// XPath gives (a collection's rows as a list).
using System.Collections;

namespace PrireNor.PAL.BeanUtils
{
    public static partial class BeanUtilsExtensions
    {
        /// <summary>The value as a list of rows: the list itself, the items of any other collection, the
        /// value alone in a list; null for null.</summary>
        public static PrirenorArrayList getValueAsCollection(this object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is PrirenorArrayList list)
            {
                return list;
            }

            if (value is ICollection collection && !(value is string))
            {
                return new PrirenorArrayList(collection);
            }

            if (value is IEnumerable enumerable && !(value is string))
            {
                var items = new PrirenorArrayList();
                foreach (var item in enumerable)
                {
                    items.Add(item);
                }

                return items;
            }

            return new PrirenorArrayList { value };
        }
    }
}
