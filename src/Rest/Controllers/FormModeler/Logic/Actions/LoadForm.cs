/*
 * Loads a form's JSON for the modeler, or an empty form that carries only a display name when no
 * form is found. Execute requires an "id" parameter. With a non-null id it reads either the first
 * form under that parent or the form with that id. With a null id it may fetch an ad hoc process's
 * summary form. CreateResponse returns the form JSON under "form", falling back to
 * CreateEmptyFormWithDisplayName, which asks the process or task services for the name.
 */
using System;
using PrireNor.Web.Interfaces.AdhocProcesses;
using Prirenor.Metadata.Forms;
using Prirenor.Metadata.Process.AdHoc;
using PrivaTo.Rest.Controllers.FormModeler.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    public class LoadForm : IFormsModelerAction
    {
        private IBuildCache _buildCache;
        private readonly IFormsMetadataManager _metadataManager;
        private readonly ILiveProcessService _liveProcessService;
        private readonly ILiveProcessTaskService _taskLiveProcessService;

        public LoadForm(
            IBuildCache buildCache,
            IFormsMetadataManager metadataManager,
            ILiveProcessService liveProcessService,
            ILiveProcessTaskService taskLiveProcessService)
        {
            _buildCache = buildCache;
            _metadataManager = metadataManager;
            _liveProcessService = liveProcessService;
            _taskLiveProcessService = taskLiveProcessService;
        }

        public BasResponse Execute(BasRequest request)
        {
            // The key must be present, but its value may be null. A null value skips the id-based
            // lookups below.
            if (!request.Parameters.Exists(p => p.Key == "id"))
            {
                throw new ArgumentNullException("id is empty");
            }

            Form form = null;
            Guid? formId = GetId(request);

            if (formId.HasValue)
            {
                if (IsLoadByParent(request))
                {
                    // Only the first form under the parent is used. An empty list leaves form
                    // null, so the empty-form fallback applies.
                    var forms = _metadataManager.GetByParentId(formId.Value, "FCMDPT");
                    form = forms.Count > 0 ? forms[0] : null;
                }
                else
                {
                    form = _metadataManager.GetForm<Form>(formId.Value, "FCMt");
                }
            }
            else if (IsSummaryForm(request))
            {
                var processId = GetProcessId(request);
                form = _liveProcessService.GetSummaryForm(processId);
            }
        

            return CreateResponse(request, form);
        }

        private BasResponse CreateResponse(BasRequest request, Form form)
        {
            // The response is marked successful even when it falls back to an empty form.
            BasResponse response = new BasResponse()
            {
                ActionType = request.ActionType,
                Result = new Result() { Success = true }
            };

            if (form != null)
            {
                response.Result.Parameters.Add(new BasParameterItem
                {
                    Key = "form",
                    Value = form.Json
                });
            }
            else
            {
                string emptyForm = CreateEmptyFormWithDisplayName(request);
                response.Result.Parameters.Add(new BasParameterItem
                {
                    Key = "form",
                    Value = emptyForm
                });
            }
            return response;
        }

        private static Guid GetProcessId(BasRequest request)
        {
            // Callers check IsSummaryForm first, which guarantees that the key exists. Its value
            // must be a Guid string, or the Guid constructor throws.
            return new Guid(request.Parameters.Find(p => p.Key == "adhocProcessId").Value);
        }

        private static Guid? GetId(BasRequest request)
        {
            // Execute guarantees the key exists. A null value yields null, and any other value
            // must be a Guid string, or a FormatException is thrown.
            if (request.Parameters.Find(p => p.Key == "id").Value == null)
            {
                return null;
            }

            return new Guid(request.Parameters.Find(p => p.Key == "id").Value);
        }

        private static bool IsLoadByParent(BasRequest request)
        {
            if (!request.Parameters.Exists(p => p.Key == "loadByParent"))
            {
                return false;
            }

            // Convert.ToBoolean returns false for a null value and accepts "true" or "false" in
            // any case. Any other text throws a FormatException.
            return Convert.ToBoolean(request.Parameters.Find(p => p.Key == "loadByParent").Value);
        }

        private static bool IsSummaryForm(BasRequest request)
        {
            // Only the presence of both keys matters; the value of isAdhocSummaryForm is never
            // read.
            return request.Parameters.Exists(p => p.Key == "adhocProcessId")
                   && request.Parameters.Exists(p => p.Key == "isAdhocSummaryForm");
        }

        private string CreateEmptyFormWithDisplayName(BasRequest request)
        {
            string displayName = CalculateDisplayName(request);

            // For a display name "Orders" this yields {"adhocform":{"displayname":"Orders"}} on
            // one line, because of Formatting.None.
            var json = JObject.FromObject(new
            {
                adhocform = new
                {
                    displayname = displayName
                }
            });

            return json.ToString(Formatting.None);
        }

        private string CalculateDisplayName(BasRequest request)
        {
            string displayName = string.Empty;

            Guid? id = GetId(request);

            // The summary check comes first, so a request with both summary keys and loadByParent
            // takes the process name. The result stays empty when neither branch applies, and
            // becomes null when the process or task is not found.
            if (IsSummaryForm(request))
            {
                var processId = GetProcessId(request);
                var process = _liveProcessService.GetProcess(processId);
                displayName = process?.DisplayName;
            }
            else if (id != null && IsLoadByParent(request))
            {
                // With loadByParent, the id identifies a task, so the task's display name titles
                // the new form.
                var process = _taskLiveProcessService.GetTask(id.Value);
                displayName = process?.DisplayName;
            }
            return displayName;
        }
    }
}
