/*
 * Builds query definitions from filter, order, skip and top arguments. The inbox and default-cases
 * variants also take a credential.
 */
using PrireNor.Defs;
using PrireNor.Web.Interfaces.QueryEngine.Model;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IQueryDefinitionBuilder
    {
        /// <summary>
        /// caseState defaults to Running. Every variant returns letTheFrameworkDoTheJob through an
        /// out argument for the caller to read.
        /// </summary>
        QueryDefinition GetQueryDefinition(string filter, string order, int skip, int top,
            out bool letTheFrameworkDoTheJob, string caseNumber = null, int? idCase = null, string caseState = "Running",
            string relatedPVToProcessEntityAttribName = null);

        QueryDefinition GetQueryDefinitionOld(string filter, string order, int skip, int top,
            out bool letTheFrameworkDoTheJob, string caseNumber = null, int? idCase = null, string caseState = "Running",
            string relatedPVToProcessEntityAttribName = null);


        QueryDefinition GetQueryDefinitionInbox(string filter, string order, int skip, int top,
            out bool letTheFrameworkDoTheJob, ICredential credential, string caseNumber = null, int? idCase = null);


        QueryDefinition GetQueryDefinitionCasesDefault(string filter, string order, int skip, int top,
            out bool letTheFrameworkDoTheJob, ICredential credential, string caseNumber = null, int? idCase = null);

    }
}
