// Stand-in for the missing product library PrireNor.UI.AJAX: the numbered AJAX actions of the pages'
// scripts (the AJAX gateway runs them): 1 the user's cases, 2 a case, 3 the applications and their
// categories, 4 removes a smart folder, 5 an interface text (string), 6 the cases of a query folder.
namespace PrireNor.UI.AJAX
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.UI;
    using PrireNor.BL;
    using PrireNor.UI.AJAX.Action.WorkPortal;
    using PrireNor.UI.WFBase;
    using PrireNor.Web.Services.Rest.SmartFoldersHandler.Facade;
    using PrireNor.WorkPortal.ValueObject;
    using Prirenor.Injection;
    using Prirenor.UtilCommon.JSON;

    public partial class AJAXActionException : Exception
    {
        public AJAXActionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>An action: it answers JSON (execute) or a string (executeToString), from the request's parameters.</summary>
    public abstract partial class AJAXAction
    {
        protected AJAXAction(CSite page)
        {
            Page = page;
        }

        protected CSite Page { get; }

        protected int UserId => Page.oUser?.Credential?.UserId ?? throw new UnauthorizedAccessException("No user is signed in.");

        public virtual bool hasStringResult() => false;

        public virtual JSONObject execute(Hashtable parameters)
        {
            throw new AJAXActionException(GetType().Name + " answers a string.");
        }

        public virtual string executeToString(Hashtable parameters)
        {
            throw new AJAXActionException(GetType().Name + " answers JSON.");
        }

        protected static string Text(Hashtable parameters, string key) => parameters[key] as string;

        protected static int Int(Hashtable parameters, string key)
        {
            int value;
            if (!int.TryParse(Text(parameters, key), out value))
            {
                throw new AJAXActionException("The parameter " + key + " must be an integer.");
            }
            return value;
        }

        protected static JSONObject CaseJson(Stubs.CaseRecord record, int idUser)
        {
            var json = new JSONObject();
            foreach (var pair in Stubs.CaseViews.CaseRow(record, idUser))
            {
                json.put(pair.Key, pair.Value);
            }
            return json;
        }

        protected static JSONObject CasesJson(IEnumerable<Stubs.CaseRecord> cases, int idUser)
        {
            var array = new JSONArray();
            foreach (var record in cases)
            {
                array.put(CaseJson(record, idUser));
            }
            return new JSONObject().put("cases", array);
        }
    }

    /// <summary>Gives the actions by number for a page.</summary>
    public partial class AJAXActionManager
    {
        private readonly CSite _page;

        private AJAXActionManager(CSite page)
        {
            _page = page;
        }

        public static AJAXActionManager GetInstance(Page page)
        {
            return new AJAXActionManager(page as CSite ?? throw new ArgumentException("AJAX actions run on a site page.", nameof(page)));
        }

        /// <summary>The action of that number; AJAXActionException for an unknown one.</summary>
        public AJAXAction GetAction(int idAction)
        {
            switch (idAction)
            {
                case 1: return new UserCasesAction(_page);
                case 2: return new CaseAction(_page);
                case 3: return new CategoriesAction(_page);
                case 4: return new RemoveSmartFolderAjaxAction(_page);
                case 5: return new ResourceAction(_page);
                case 6: return new FolderCasesAction(_page);
                default: throw new AJAXActionException("Unknown action " + idAction);
            }
        }
    }

    /// <summary>1: the cases the user takes part in (closed ones too with all=1).</summary>
    public partial class UserCasesAction : AJAXAction
    {
        public UserCasesAction(CSite page) : base(page) { }

        public override JSONObject execute(Hashtable parameters)
        {
            return CasesJson(new CBLWorkPortal(Page.oUser?.Credential).GetUserCases(Text(parameters, "all") == "1"), UserId);
        }
    }

    /// <summary>2: the case idCase, with its values.</summary>
    public partial class CaseAction : AJAXAction
    {
        public CaseAction(CSite page) : base(page) { }

        public override JSONObject execute(Hashtable parameters)
        {
            var record = Stubs.ProcessEngine.FindCase(Int(parameters, "idCase")) ?? throw new AJAXActionException("The case does not exist.");
            var values = new JSONObject();
            foreach (var pair in CBLWorkPortal.Values(record))
            {
                values.put(pair.Key, pair.Value);
            }
            return CaseJson(record, UserId).put("values", values);
        }
    }

    /// <summary>3: the applications and their categories.</summary>
    public partial class CategoriesAction : AJAXAction
    {
        public CategoriesAction(CSite page) : base(page) { }

        public override JSONObject execute(Hashtable parameters)
        {
            var bl = new CBLApplication();
            var applications = new JSONArray();
            foreach (DataRow app in bl.GetApplication(0).Tables[0].Rows)
            {
                var categories = new JSONArray();
                foreach (DataRow category in bl.GetCategory(Convert.ToInt32(app["idApplication"]), true, false).Tables[0].Rows)
                {
                    categories.put(new JSONObject().put("idCategory", category["idCategory"]).put("name", category["catDisplayName"]));
                }
                applications.put(new JSONObject().put("idApplication", app["idApplication"]).put("name", app["appDisplayName"]).put("categories", categories));
            }
            return new JSONObject().put("applications", applications);
        }
    }

    /// <summary>4: removes the user's smart folder idSmartFolder.</summary>
    public partial class RemoveSmartFolderAjaxAction : AJAXAction
    {
        public RemoveSmartFolderAjaxAction(CSite page) : base(page) { }

        public override JSONObject execute(Hashtable parameters)
        {
            var id = Int(parameters, "idSmartFolder");
            var result = ServiceLocator.GlobalLazyComponentForLegacyCode<ISmartFoldersHandlerFacade>.Service.RemoveSmartFolder(Page.oUser?.Credential, id, 0);
            return RemoveSmartFolderAction.Serialize(id, result.Done, result.Message);
        }
    }

    /// <summary>5: the interface text of key (a string).</summary>
    public partial class ResourceAction : AJAXAction
    {
        public ResourceAction(CSite page) : base(page) { }

        public override bool hasStringResult() => true;

        public override string executeToString(Hashtable parameters)
        {
            return CResourceManager.RM.GetString(Text(parameters, "key") ?? throw new AJAXActionException("The parameter key is required."));
        }
    }

    /// <summary>6: the cases of the query folder h_WPFolder.</summary>
    public partial class FolderCasesAction : AJAXAction
    {
        public FolderCasesAction(CSite page) : base(page) { }

        public override JSONObject execute(Hashtable parameters)
        {
            var bl = new CBLWorkPortal(Page.oUser?.Credential);
            var folder = (WPQueryTO)bl.GetWPQuery(Int(parameters, "h_WPFolder"));
            return CasesJson(bl.GetFolderCases(folder), UserId).put("folder", folder.getName());
        }
    }
}
