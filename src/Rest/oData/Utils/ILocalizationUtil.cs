/*
 * Produces display names for custom and internal columns. Each call takes a default name alongside
 * the lookup keys.
 */
using Prirenor.Metadata.Workportal.CustomColumns;
using System;


namespace PrivaTo.Rest.oData.Utils
{
    public interface ILocalizationUtil
    {
        string ResolveMultilanguage(Guid cutsomColumnGuid, Guid customizedColumnResultGuid, string defaultName);
        string GetHeaderName(EInternalColumns? column, string defaultName);
    }
}
