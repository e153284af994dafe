/*
 * Describes the grid columns of the work portal as JSON headers, taken either from a process's
 * custom column configuration (GetHeaders) or from the default one (GetHeadersDefault). Each
 * configured column becomes an object with its id, the field key used for data rows, a case or
 * workitem category, a localized display name and a data type name. The credential parameters are
 * not used by the shown methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.MetadataManager;
using Prirenor.Metadata.Workportal.CustomColumns;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using Prirenor.Metadata.Entity.Attributes;
using Prirenor.Metadata.Workportal;
using Prirenor.Metadata.Interfaces;
using PrireNor.Defs;
using PrireNor.Web.Interfaces.PAL;
using PrivaTo.Rest.oData.Utils.Utils;

namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    /// <summary>
    /// Registered as a singleton; the only state is the injected services and the fixed header
    /// list.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class InboxHeadersService : IInboxHeadersService
    {
        private readonly IMetadataManager _metadataManager;
        private readonly ILocalizationUtil _localizationUtil;
        private readonly IBACEntityManagerUtilServices _entityManagerUtil;
        private readonly ICustomColumnsService _customColumnsService;

        /// <summary>
        /// Internal column names that are categorized as work item headers; every other column is a
        /// case header.
        /// </summary>
        List<string> workitemsHeaders = new List<string>
        {
            "IdTask",
            "CurrentUserLocation",
            "CurrentUserFullName",
            "CurrentUserUsername",
            "TaskState",
            "ExpirationDate",
            "idWorkItem"
        };
        public InboxHeadersService(IMetadataManager metadataManager, ILocalizationUtil localizationUtil, IBACEntityManagerUtilServices entityManagerService, ICustomColumnsService customColumnsService)
        {
            _metadataManager = metadataManager;
            _localizationUtil = localizationUtil;
            _entityManagerUtil = entityManagerService;
            _customColumnsService = customColumnsService;
        }

        public JArray GetHeaders(ICredential credential, Guid? processId = null)
        {
            CustomColumn customColumn = _customColumnsService.GetCustomColumns(processId);
            return GetJson(customColumn);
        }

        public JArray GetHeadersDefault(ICredential credential)
        {
            CustomColumn customColumn = _customColumnsService.GetDefaultCustomColumns();
            return GetJson(customColumn);
        }
        private JArray GetJson(CustomColumn customColumn)
        {
            var headersResult = new JArray();

            // Json.NET adds each element of an enumerable as a separate entry, so the array holds
            // one object per configured column, in configuration order.
            headersResult.Add(customColumn.Columns.Select(column => GetHeaderToken(customColumn, column)));
            return headersResult;
        }

        private JToken GetHeaderToken(CustomColumn customColumn, CustomizedColumnResult column)
        {
            string columnKey = GetColumnKey(column);
            return JObject.FromObject(new
            {
                id = column.Id,
                field = columnKey,
                category = GetCategory(column),
                displayName = GetDisplayName(customColumn, column),
                type = GetType(column)
            });

        }

        private string GetColumnKey(CustomizedColumnResult column)
        {
            // Internal columns become @-prefixed keys, with Process and IdTask renamed to
            // @ProcessDisplayName and @TaskDisplayName, the names InboxDataService writes through
            // GetFieldNameMatch; attribute columns use their XPath, which InboxDataService also
            // uses as the key for attribute fields.
            if (column.InternalColumn != null)
            {
                if (column.InternalColumn.ToString().Equals("Process"))
                {
                    return $"@ProcessDisplayName";
                }
                if (column.InternalColumn.ToString().Equals("IdTask"))
                {
                    return $"@TaskDisplayName";
                }
                return $"@{column.InternalColumn}";
            }
            if(column.Attribute != null)
            {
                return column.Attribute.Xpath;
            }
            return column.DisplayName;
        }

        private string GetDisplayName(CustomColumn customColumn, CustomizedColumnResult column)
        {
            // if an internalcolumn use inbox.json, if it is a fragmented column use custom headers
            if (column.InternalColumn != null && customColumn.UseDefault)
            {
                return _localizationUtil.GetHeaderName(column.InternalColumn, column.DisplayName);
            }
            return _localizationUtil.ResolveMultilanguage(customColumn.Id.Value, column.Id, column.DisplayName);
        }

        /// <summary>
        /// Solves the category of headers
        /// </summary>
        /// <param name="column"></param>
        /// <returns>the category</returns>
        private string GetCategory(CustomizedColumnResult column)
        {
            // A null InternalColumn gives an empty string from ToString(), so attribute and
            // display-name columns always fall into the case category.
            if (!workitemsHeaders.Contains(column.InternalColumn.ToString()))
            {
                return Category.@case.ToString();
            }
            return Category.workitem.ToString();
        }

        private string GetType(CustomizedColumnResult column)
        {
            // Internal columns are all VarChar except CreationDate and SolutionDate, which are
            // DateTime. Attribute columns take their type from the entity manager, so
            // ContextEntity must have a value. Any other column is VarChar.
            if (column.InternalColumn != null && column.InternalColumn != null)
            {
                switch (column.InternalColumn)
                {
                    // IdCase is reported as VarChar here, like the other identifier columns.
                    case EInternalColumns.IdCase:
                        return "VarChar";
                    case EInternalColumns.CreationDate:
                        return "DateTime";
                    case EInternalColumns.SolutionDate:
                        return "DateTime";
                    case EInternalColumns.IdWFClass:
                        return "VarChar";
                    case EInternalColumns.IdTask:
                        return "VarChar";
                    case EInternalColumns.TaskState:
                        return "VarChar";
                }

                return "VarChar";
            }
            if (column.Attribute != null)
            {
                return _entityManagerUtil.GetAttribTypeAsString(column.Attribute.ContextEntity.Value,column.Attribute.Xpath);
            }

            return "VarChar";
        }
    }
}
