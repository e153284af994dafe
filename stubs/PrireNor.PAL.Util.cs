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

namespace PrireNor.PAL.Util
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.EntityManager;

    /// <summary>Resolves xpaths of an entity into its attributes, facts and related entities.</summary>
    public static partial class BACEntityManagerUtil
    {
        public static bool TryGetEMAttXPath(CEntity entity, string xpath, out CAttribute attribute) => entity.TryGetEMAttXPath(xpath, out attribute);

        public static CAttribute GetEMAttXPath(CEntity entity, string xpath) => entity.GetEMAttXPath(xpath);

        /// <summary>The fact the xpath names; null when it names none.</summary>
        public static CFact GetEMFactXPath(CEntity entity, string xpath) => entity.GetEMFactXPath(xpath);

        /// <summary>The entity an xpath leads to: the related entity of its attribute, or the right entity of its fact.</summary>
        public static CEntity GetEMEntityXPath(CEntity entity, string xpath)
        {
            if (string.IsNullOrEmpty(xpath))
            {
                return entity;
            }

            if (entity.TryGetEMAttXPath(xpath, out var attribute) && attribute.RelatedEntity != null)
            {
                return attribute.RelatedEntity;
            }

            return entity.GetEMFactXPath(xpath)?.RightEntity ?? throw new KeyNotFoundException("The xpath " + xpath + " of " + entity.Name + " leads to no entity");
        }
    }

    /// <summary>Formats dates for display.</summary>
    public static partial class CDateFormatter
    {
        /// <summary>The date as yyyy-MM-dd (with the time, HH:mm, when withTime is true).</summary>
        public static string ToShortDateString(DateTime date, bool withTime) =>
            date.ToString(withTime ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }
}
