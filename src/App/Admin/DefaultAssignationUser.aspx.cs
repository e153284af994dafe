/*
 * Page for choosing a default assignation user. It only declares its label and category-selector
 * controls; all behavior comes from the inherited CDefaultAssignationUser.
 */
using System.Web;

using Prirenor.UtilCommon.Scheduler.VOs;

using PrireNor.UI;
using PrireNor.UI.AJAX;

using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.UI.WFBase;

using PrivaTo.App.WorkPortal;
using PrivaTo.App.Admin;

using PrireNor.Authorization;
using Prirenor.UtilCommon.Constants;
using Prirenor.UtilCommon.Scheduler.BO;
using PrireNor.Commons.Base;


namespace PrivaTo.App.Admin
{
    public class DefaultAssignationUser : PrireNor.UI.WFBiz.CDefaultAssignationUser
    {

        protected PrireNor.UI.WFBase.CLabel lblHelp;
        protected PrireNor.UI.WFBase.CLabel lblSelectProcess;
        /// <summary>
        /// Same SelectCategoryItem type that CaseSearch looks up by this ID and casts to
        /// CSelectCategoryItem.
        /// </summary>
        protected SelectCategoryItem selectCategoryControl;

        protected PrireNor.UI.WFBase.CLabel lblOrganization; protected PrireNor.UI.WFBase.CLabel ClabelOrganization;

        protected PrireNor.UI.WFBase.CLabel lblSelectUser;
        

    }
}
