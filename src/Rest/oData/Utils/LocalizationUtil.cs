/*
 * Resolves display names for case-list columns. Custom column names come from the resource
 * catalog, while internal columns are mapped to localisation keys whose captions come from
 * CCaseList, with the key as fallback.
 */
using Prirenor.Injection.Attributes;

namespace PrivaTo.Rest.oData.Utils
{
    using System;
    using Prirenor.Metadata.Workportal.CustomColumns;
    using PrireNor.Defs.AppDomains.Interfaces;
    using PrireNor.Render.CaseList;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class LocalizationUtil : ILocalizationUtil
    {
        private readonly IResourceCatalog _resourceCatalog;

        public LocalizationUtil(IResourceCatalog resourceCatalog)
        {
            _resourceCatalog = resourceCatalog;
        }

        public string ResolveMultilanguage(Guid cutsomColumnGuid, Guid customizedColumnResultGuid, string defaultName)
        {
            // The lookup key joins the result GUID with ":DisplayName" under the custom column
            // GUID, and defaultName is passed as the fallback.
            return this._resourceCatalog.GetStringMetadata(cutsomColumnGuid,
                $"{customizedColumnResultGuid}:DisplayName", defaultName);
        }

        public string GetHeaderName(EInternalColumns? column, string defaultName)
        {
            var colKey = this.GetColumnLocalizableKey(column, defaultName);
            var columnName = CCaseList.GetColumnCaption(colKey);
            // A null or empty caption falls back to the key itself.
            if (columnName == null)
                columnName = colKey;
            if (columnName.Length == 0)
                columnName = colKey;
            return columnName;
        }

        private string GetColumnLocalizableKey(EInternalColumns? column, string defaultName)
        {
            // A null column, WIDISPLAYNAME and any unlisted column all fall through to
            // defaultName.
            if (column != null)
            {
                switch (column)
                {
                    case EInternalColumns.SOLUTIONDATE: return "CASSOLUTIONDATE";
                    case EInternalColumns.ESTIMATEDSOLUTIONDATE: return "wiEstimatedSolutionDate";
                    case EInternalColumns.CREATIONDATE: return "CASCREATIONDATE";
                    case EInternalColumns.CURRENTTASK: return "CurrentTask";
                    case EInternalColumns.PROCESSDISPLAYNAME: return "WFCLSDISPLAYNAME";
                    case EInternalColumns.WIDISPLAYNAME: break;
                    case EInternalColumns.RADNUMBER: return "RADNUMBER";
                }
            }

            return defaultName;
        }
    }
}
