/*
 * Saves the JSON of a live process form, either the process's summary form or the form of one of
 * its tasks, as a forms modeler action. Execute first reads and validates the request into
 * instance fields, then hands three delegates to the metadata manager's change set: create or
 * update the form, clear its cache entries, and purge the engine. The fields carry state from the
 * validation step into the later steps, so parameters must be loaded before the change set runs.
 * The reply reports the saved form's id.
 */
namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    using System;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Results;
    using PrireNor.WarmUp.Contract.Formatters;
    using PrivaTo.Rest.Controllers.ControllerUtil;
    using PrivaTo.Rest.Controllers.FormModeler.Model;
    using PrireNor.Commons;
    using PrireNor.UI.AJAX;
    using PrireNor.Web.Modules;
    using PrireNor.UI;
    using System.Web;
    using PrireNor.Web.Interfaces.AdhocProcesses;
    using PrireNor.Authentication.Service;
    using Prirenor.Metadata.Interfaces;
    using PrireNor.WFES.LiveProcess.Repository;
    using Prirenor.Metadata.Forms;
    using Prirenor.Metadata.Process.AdHoc;
    using Prirenor.Interfaces.MetadataManager;
    using Prirenor.Metadata;

    internal class SaveForm : IFormsModelerAction
    {
        private readonly IMetadataManager _metadataManager;
        private readonly ILiveProcessTaskService _adhocTaskRepository;
        private readonly ILiveProcessService liveProcessService;
        private readonly ILiveProcessDataSchemaService _adhocDataSchemaRepository;
        private readonly IAuthenticationService _authenticationService;
        private readonly ILiveProcessEngineClient liveProcessEngineClient;
        /// <summary>
        /// These four fields are filled by LoadAndValidateParametersFrom and read by the later
        /// steps of the same Execute call.
        /// </summary>
        private AdhocProcess _adhocProcess;
        private bool _isSummaryForm;
        private Guid _adhocTaskId;
        private string _formContent;

        public SaveForm(
            IMetadataManager metadataManager,
            ILiveProcessService liveProcessService,
            ILiveProcessDataSchemaService adhocDataSchemaRepository,
            ILiveProcessTaskService adhocTaskRepository,
            IAuthenticationService authenticationService,
            ILiveProcessEngineClient liveProcessEngineClient)
        {
            _metadataManager = metadataManager;
            this.liveProcessService = liveProcessService;
            _adhocDataSchemaRepository = adhocDataSchemaRepository;
            _adhocTaskRepository = adhocTaskRepository;
            _authenticationService = authenticationService;
            this.liveProcessEngineClient = liveProcessEngineClient;
        }

        public BasResponse Execute(BasRequest request)
        {
            LoadAndValidateParametersFrom(request);
            // Captured by both lambdas: the first assigns it and CleanCache reads it, so
            // CleanCache sees the id only after the first delegate has run.
            Guid? formId = null;
            _metadataManager.ExecuteChangeSet(
                () => {formId = this.CreateOrUpdateForm();},
                () => {this.CleanCache(formId);},
                () => this.liveProcessEngineClient.PurgeAll());
            return Response(formId);
        }

        private void LoadAndValidateParametersFrom(BasRequest request)
        {
            // Checks that the current user may perform the DataSchema action on the process named
            // by "adhocProcessId"; a value that is not a GUID makes the Guid constructor throw.
            _adhocProcess = this.liveProcessService.ValidateAction(
                _authenticationService.LoadCredential(HttpContext.Current),
                new Guid(request.Parameters.Find((p) => p.Key == "adhocProcessId").Value),
                LiveProcessAction.DataSchema);
            // The text is parsed case-insensitively as "True" or "False"; any other text throws a
            // FormatException.
            _isSummaryForm = Convert.ToBoolean(request.Parameters.Find((p) => p.Key == "isAdhocSummaryForm").Value);
            if (!this._isSummaryForm)
            {
                // A task id is needed only for task forms, and it must name a task of this
                // process, otherwise an ArgumentException is thrown.
                this._adhocTaskId = Guid.Parse(request.Parameters.Find((p) => p.Key == "adhocTaskId").Value);
                if (this._adhocTaskRepository.GetTask(this._adhocProcess.Id.Value, this._adhocTaskId) == null)
                {
                    throw new ArgumentException($"The task with id {this._adhocTaskId} does not belong to the process {this._adhocProcess.Id.Value}");
                }
            }
            // This check runs after the process and task checks, so their errors surface first.
            if (!request.Parameters.Exists(p => p.Key == "json")) throw new ArgumentNullException("json", "form json is empty");
            // The JSON arrives HTML-encoded; for example "&quot;" becomes a double quote.
            this._formContent = HttpUtility.HtmlDecode(request.Parameters.Find((p) => p.Key == "json").Value);
        }

        private BasResponse Response(Guid? formId)
        {
            // Success is set to true on every reply; failures leave Execute as exceptions instead.
            var response = new BasResponse { ActionType = FormsModelerAction.SaveForm };
            response.Result = new Result();
            response.Result.Success = true;
            // A null formId turns into an empty string here.
            response.Result.Parameters.Add(new BasParameterItem() { Key = "idForm", Value = formId.ToString() });
            return response;
        }

        private Guid CreateOrUpdateForm()
        {
            Form form = null;
            if (_isSummaryForm)
            {
                form = this.InternalSaveForm(this.liveProcessService.GetSummaryForm(this._adhocProcess.Id.Value), this._formContent, this._adhocProcess.Id.Value);
                // When the process had no summary form yet, the new form's id is linked to it, the
                // process is saved, and its cached definition is evicted.
                if (this._adhocProcess.SummaryForm == null)
                {
                    this._adhocProcess.SummaryForm = form.Id;
                    this._metadataManager.SaveWithOperationalChangeSet(this._adhocProcess);
                    this.liveProcessEngineClient.RemoveProcDefClassFromCache(this._adhocProcess.Id.Value);
                }
            }
            else
            {
                var forms = this._metadataManager.GetByParentId<Form>(this._adhocTaskId);
                // Only the first form found under the task is updated; when none exists, null
                // makes InternalSaveForm create one.
                form = forms.Count > 0 ? forms[0] : null;
                form = this.InternalSaveForm(form, this._formContent, this._adhocTaskId);
            }
            return (Guid)form.Id;
        }

        private Form InternalSaveForm(Form form, string content, Guid? parent)
        {
            if (form == null)
            {
                // The generated name is "Form_" plus the new GUID and fills both name arguments.
                var guid = Guid.NewGuid(); var name = $"Form_{guid}";
                form = new Form(guid, name, name);
                form.ParentId = parent;
            }
            // Reset to false on every save, for new and existing forms alike.
            form.DeployOnParent = false;
            // The stored Json is whatever CreateDataModel returns, not the raw content.
            form.Json = (this.SaveDataModel(content));
            _metadataManager.SaveWithOperationalChangeSet(form);
            return form;
        }

        private string SaveDataModel(string form)
        {
            // The data model is always built against the process id, even for task forms.
            return _adhocDataSchemaRepository.CreateDataModel(_adhocProcess.Id.Value ,form);
        }

        private void CleanCache(Guid? formId)
        {
            // Entries are removed under both the form id and the process id.
            liveProcessEngineClient.RemoveFormFromCache(formId.Value);
            liveProcessEngineClient.RemoveFormFromCache(_adhocProcess.Id.Value);
        }
    }
}
