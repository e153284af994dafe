/*
 * Resolves which column set a work portal listing shows by taking the most specific stored
 * configuration and falling back to a built-in default set. GetCustomColumns tries the
 * process-level result first, then the application of that process, then the general custom
 * column. A result that is missing, has no columns or is flagged UseDefault is replaced with the
 * list built from metadataHeaderDefault. A non-default result is made to contain a case number
 * column, and vocabularies are loaded on whatever result is returned.
 */
using Prirenor.Injection.Attributes;
using System;
using System.Linq;
using System.Web.Configuration;
using PrireNor.Web.Interfaces.QueryEngine;
using Prirenor.Metadata.Workportal.CustomColumns;
using Prirenor.Diagnostics.Collector;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils.WorkPortal
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    public class CustomColumnsService : ICustomColumnsService
    {
        private readonly ICustomColumnFacade _customColumnFacade;
        private readonly IWorkflowServices _workflow;
        /// <summary>
        /// This dictionary is relationed with the InternalColumns generate metada header. 
        /// Only Default Headers
        /// </summary>
        private Dictionary<Guid, string> metadataHeaderDefault = new Dictionary<Guid, string>()
        {
            { new System.Guid("d3bda051-5034-4b89-93e9-57288a40d9b8"), EInternalColumns.CaseNumber.ToString() },
            { new System.Guid("425aa81c-60b1-45df-a8b8-152acfaa0f84"), EInternalColumns.State.ToString() },
            { new System.Guid("d1abb8d1-92a4-41b8-8e95-33be29bdaf46"), EInternalColumns.ProcessName.ToString() },
            { new System.Guid("4e5f6dbb-59aa-4251-a4db-17d1346cc918"), EInternalColumns.StartDate.ToString() },
            { new System.Guid("d560bc85-e9e3-4053-be0f-de9a248acfed"), EInternalColumns.DueDate.ToString() },
            { new System.Guid("bc332a89-141a-46a0-8066-e1a05b60e1b5"), EInternalColumns.Activity.ToString() }
        };

        #region Injected Constructor
        public CustomColumnsService(
            ICustomColumnFacade customColumnFacade,
            IWorkflowServices workflowService)
        {
            _customColumnFacade = customColumnFacade;
            _workflow = workflowService;
        }

        /// <summary>
        /// processId is optional; without it the process and application lookups are skipped and
        /// only the general custom column is tried.
        /// </summary>
        public CustomColumn GetCustomColumns(Guid? processId = null)
        {
            CustomColumn customColumnResult = null;
            if (processId.HasValue)
            {
                var appId = _workflow.GetProcessDefinitionApplicationGuid(processId.Value);
                // The process-specific result wins; when the facade returns null for it, the
                // configuration of the process's application is used instead.
                customColumnResult = _customColumnFacade.GetProcessCustomizedResult(processId.Value, appId)
                    ?? _customColumnFacade.GetApplication(appId);
            }

            customColumnResult =
                customColumnResult
                ?? _customColumnFacade.GetCustomColumn();

            // A stored result flagged UseDefault is thrown away in favour of a freshly built
            // default set, so its own Columns are never returned.
            if (customColumnResult == null || customColumnResult.Columns == null || customColumnResult.UseDefault)
            {
                customColumnResult = GetDefaultCustomColumns();
            }

            // Postcondition: Always must include the case number column.
            if (customColumnResult != null && customColumnResult.Columns != null && !customColumnResult.UseDefault)
            {
                // Only non-default results reach this check, because GetDefaultCustomColumns sets
                // UseDefault and already includes the case number; a missing case number column is
                // appended at the end of the list.
                if (customColumnResult.Columns.FirstOrDefault(c => c.InternalColumn == EInternalColumns.CaseNumber) == null)
                {
                    customColumnResult.Columns.Add(GetCaseNumberToken());
                }
            }

            // Runs on the final result whichever branch produced it, including the default set.
            _customColumnFacade.LoadVocabularies(customColumnResult);

            return customColumnResult;
        }

        public CustomColumn GetDefaultCustomColumns()
        {
            var dataObject = new CustomColumn()
            {
                Columns = new List<CustomizedColumnResult>(),
                UseDefault = true
            };

            // Each dictionary value is an EInternalColumns name, which AddCustomColumn parses back
            // into the enum, so an entry whose value is not an enum name would make Enum.Parse
            // throw.
            dataObject.Columns.AddRange(metadataHeaderDefault.Select(mh => AddCustomColumn(mh.Key, mh.Value)));

            return dataObject;
        }

        private CustomizedColumnResult GetCaseNumberToken()
        {
            // Uses the same Guid and display name as the CaseNumber entry of
            // metadataHeaderDefault, so the appended column matches the default one.
            return new CustomizedColumnResult()
            {
                Id = new Guid("d3bda051-5034-4b89-93e9-57288a40d9b8"),
                DisplayName = EInternalColumns.CaseNumber.ToString(),
                InternalColumn = EInternalColumns.CaseNumber
            };
        }

        /// <summary>
        /// Add custom columns depending on the id and key.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="key">The key.</param>
        private CustomizedColumnResult AddCustomColumn(Guid id, string key)
        {
            return new CustomizedColumnResult()
            {
                Id = id,
                DisplayName = key,
                InternalColumn = (EInternalColumns)Enum.Parse(typeof(EInternalColumns), key)
            };
        }
        #endregion
    }
}
