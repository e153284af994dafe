/*
 * Workflow engine service classes over CWorkflowSOAWrapper: WorkflowEngineSOA adds designer-style
 * component disposal, the host factory is typed to ISecureWorkflowEngineSOA, and
 * SecureWorkflowEngineSOA inherits the wrapper with no members of its own.
 */
using System.ComponentModel;
using PrireNor.Web.Services;
using PrireNor.Web.Services.WCF;

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for WorkflowEngineSOA.
    /// </summary>
    public class WorkflowEngineSOA : CWorkflowSOAWrapper
    {
        private IContainer components;

        public WorkflowEngineSOA()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null, so only the base Dispose runs.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    ///Service Factory
    public class WorkflowServiceHostFactory : PrirenorServiceHostFactoryBase<ISecureWorkflowEngineSOA>
    {
    }

    /// <summary>
    /// Workflow Interface secured through User Credentials
    /// </summary>
    public class SecureWorkflowEngineSOA : CWorkflowSOAWrapper
    {
    }
}
