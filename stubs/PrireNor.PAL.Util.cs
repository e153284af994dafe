// Stand-in for the missing product library PrireNor.PAL.Util: text utilities.
using System.Globalization;
using System.Text;

namespace PrireNor.PAL.Util
{
    public static partial class Util
    {
        /// <summary>The text without diacritics ("Gestión" becomes "Gestion").</summary>
        public static string RemoveDiacritics(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var decomposed = text.Normalize(NormalizationForm.FormD);
            var result = new StringBuilder(decomposed.Length);
            foreach (var c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    result.Append(c);
                }
            }
            return result.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
