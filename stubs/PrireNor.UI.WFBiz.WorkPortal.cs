// Stand-in for the missing product library PrireNor.UI.WFBiz.WorkPortal: the work portal's user
// controls (the application and category chooser).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using PrireNor.Organization;

namespace PrireNor.UI.WFBiz.WorkPortal
{
    /// <summary>
    /// Chooses an application and one of its categories: setApplicationInfo gives the applications
    /// (idApplication, appDisplayName), addCategoryInfo adds categories (idCategory, catDisplayName,
    /// idApplication); it renders the select fields idApplication and idCategory (the posted values
    /// stay chosen).
    /// </summary>
    public partial class CSelectCategoryItem : PrireNor.UI.WFBase.BaseUserControl
    {
        private readonly List<Tuple<int, string>> _applications = new List<Tuple<int, string>>();
        private readonly List<Tuple<int, string, int>> _categories = new List<Tuple<int, string, int>>();

        public void setApplicationInfo(DataSet applications, CUser user)
        {
            foreach (DataRow row in applications.Tables[0].Rows)
            {
                _applications.Add(Tuple.Create(Convert.ToInt32(row["idApplication"]), Convert.ToString(row["appDisplayName"])));
            }
        }

        public void addCategoryInfo(DataSet categories, CUser user)
        {
            foreach (DataRow row in categories.Tables[0].Rows)
            {
                _categories.Add(Tuple.Create(Convert.ToInt32(row["idCategory"]), Convert.ToString(row["catDisplayName"]), Convert.ToInt32(row["idApplication"])));
            }
        }

        /// <summary>The chosen application (posted idApplication), or 0.</summary>
        public int SelectedApplication => int.TryParse(Request?.Form["idApplication"] ?? Request?.QueryString["idApplication"], out var id) ? id : 0;

        /// <summary>The chosen category (posted idCategory), or 0.</summary>
        public int SelectedCategory => int.TryParse(Request?.Form["idCategory"] ?? Request?.QueryString["idCategory"], out var id) ? id : 0;

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write("<select name=\"idApplication\">");
            foreach (var app in _applications)
            {
                writer.Write("<option value=\"" + app.Item1 + "\"" + (app.Item1 == SelectedApplication ? " selected" : "") + ">" + HttpUtility.HtmlEncode(app.Item2) + "</option>");
            }
            writer.Write("</select> <select name=\"idCategory\">");
            foreach (var category in _categories)
            {
                writer.Write("<option value=\"" + category.Item1 + "\" data-application=\"" + category.Item3 + "\"" + (category.Item1 == SelectedCategory ? " selected" : "") + ">"
                    + HttpUtility.HtmlEncode(category.Item2) + "</option>");
            }
            writer.Write("</select>");
        }
    }
}
