/*
 * Entity administration page built on CEntityAdmin. Page_Load sets the header, reads idEntity
 * through A.ReadQFInt with a default of 0, and adds one control to SpanEntity. An id of 0 shows
 * the entity list. Otherwise it shows the entity view, or an editor when a record key was
 * supplied. Entities whose key type is SurrogateKey take that key as a string, and all others take
 * it as an integer.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.UI.Admin;
using PrireNor.VisualDev;
using PrireNor.Interop.WindowsDialogs;
using PrireNor.Widgets.System.Xml;
using PrireNor.Common.System.Xml;
using PrireNor.Render.Util;
using PrireNor.Defs;

namespace PrivaTo.App.Admin 
{
    /// <summary>
    /// Descripción breve de Entity.
    /// </summary>
    public class Entity : PrireNor.UI.WFBiz.CEntityAdmin
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanHeader;

        #region Web Form Designer generated code

        protected void Page_Load(object sender, System.EventArgs e)
        {
            //Set my async request header
            this.SpanHeader.InnerHtml = GetHeader();
      

            //Get data
            idEntity = A.ReadQFInt("h_idEntity", 0, "idEntity");

            // Zero is both the default and the list case, so a request with no entity id lands on
            // the list.
            if (idEntity == 0)
            {				 
                //Render links
                H.RenderLocation(RM.GetString("Entities"));
                SpanEntity.Controls.Add(GetListEntity());
            }
            else
            {
                //Test entity mapping mode
                if (this.GetSurrogateKeyType(idEntity) == EntityKeyType.SurrogateKey)
                {
                    //Get idBusinessKey
                    idSurrogateKey = 0;
                    // In this branch the key is a string and idSurrogateKey stays 0; an empty
                    // string means no record was chosen.
                    string businnessKey = A.ReadQFString("h_idSurrogateKey", "", "idSurrogateKey");
                    if (businnessKey.Length == 0)
                    {
                        SpanEntity.Controls.Add(GetEntity(idEntity));
                    }
                    else
                    {
                        SpanEntity.Controls.Add(this.EditEntity(idEntity, businnessKey, 0, 0));
                    }
                }
                else
                {
                    //Get id 
                    idSurrogateKey = A.ReadQFInt("h_idSurrogateKey", 0, "idSurrogateKey");

                    //Execute
                    if (idSurrogateKey == 0)
                    {
                        // An integer key of 0, the default, means no record was chosen, so the
                        // entity view replaces the editor.
                        SpanEntity.Controls.Add(GetEntity(idEntity));
                    }
                    else
                    {
                        SpanEntity.Controls.Add(this.EditEntity(idEntity, idSurrogateKey, 0, 0));
                    }
                }
            }
        }

        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion
    }
}
