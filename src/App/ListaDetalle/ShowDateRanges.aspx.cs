/*
 * Builds a date-range filter tree from the "start" and "end" query values. Page_Load checks
 * authorization, then SetDateRanges walks month by month and groups the months by year and quarter
 * through FillQuarter. GetQueryData later calls FillTreeView, which turns that grouping into a
 * flat list of nodes, each carrying its own id and its parent's id. All ids come from the shared
 * m_treeIndex counter. CreateNode then picks an icon for each node by its type, so SetDateRanges
 * must run before any tree is built.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Text;
using System.Threading;
using System.Resources;

using PrireNor.UI.WFBase;
using PrireNor.WorkPortal.ValueObject;
using PrireNor.WorkPortal.ValueObject.GraphicAnalysis;
using PrireNor.Metadata;
using Prirenor.Metadata;
using PrireNor.Defs.Base;
using PrireNor.Util;

namespace PrivaTo.App.ListaDetalle
{
    /// <summary>
    ///     Page that shows the date ranges filter tree
    /// </summary>
    public class ShowDateRanges : PrireNor.UI.WFBiz.WorkPortal.CWPTreePage
    {
        /// <summary>
        /// Maps a year string to a table keyed "Q1".."Q4", and each of those maps a month-number
        /// string to its quarter number.
        /// </summary>
        private Hashtable  m_Years;
        /// <summary>
        /// Years in the order first met; the month walk is chronological, so this list is
        /// ascending, whereas the Hashtable keeps no order.
        /// </summary>
        private ArrayList m_YearsOrder;
        private String m_sSelectedValue;
        /// <summary>
        /// Starts at 0, so the first node gets id 1; it is never reset on this instance.
        /// </summary>
        private int m_treeIndex = 0;
        protected System.Web.UI.HtmlControls.HtmlForm Filter_Tree;

        public ShowDateRanges() : base ("")
		{
			this.ContextMenuId = "";
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.CheckUserAuthorization(AuthorizationPages.GraphicAnalysisDesigner);
            this.SetDateRanges();
            // An empty value selects the All node. Every other node is selected only when its node
            // id equals this string exactly.
            String sValue = SecurityUtils.sanitizeData(Request.QueryString["selected"]);
            m_sSelectedValue = sValue;
            
        }

        protected override void OnInit(EventArgs e)
		{
			this.InitializeComponent();
			base.OnInit(e);
		}
		
        /// <summary>
        ///     Initialize components
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
        }

        /// <summary>
        ///     Gets the selected value
        /// </summary>
        /// <returns>The selected value</returns>
        public String GetSelectedValue()
        {
            return m_sSelectedValue;
        }
        protected void SetDateRanges()
        {

            // Each value is split on '-' and read as month, day, year (parts 0, 1, 2). A missing
            // parameter or one with fewer than three parts throws here.
            String sStart = Request.QueryString["start"];
            String sEnd = Request.QueryString["end"];

            String[] arrStart = sStart.Split('-');
            String[] arrEnd = sEnd.Split('-');
            DateTime dtStart = new DateTime(Convert.ToInt32(arrStart[2]), Convert.ToInt32(arrStart[0]), Convert.ToInt32(arrStart[1]));
            DateTime dtEnd = new DateTime(Convert.ToInt32(arrEnd[2]), Convert.ToInt32(arrEnd[0]), Convert.ToInt32(arrEnd[1]));
            // The walk starts on day 1 of the start month, so that month is always included. The
            // end month is included only if the end falls after its first midnight. Example: start
            // in month 11, end on day 1 of month 2 of the next year; the loop visits months 11, 12
            // and 1, then stops because dtAux equals dtEnd.
            DateTime dtAux = new DateTime(dtStart.Year, dtStart.Month, 1);
            m_Years = new Hashtable(); //key: year, value: htQrts
            m_YearsOrder = new ArrayList();  //array list to order th years        
	        while(dtAux  < dtEnd)
	        {                
                // The first month seen in a year creates its quarter table and records the year's
                // order.
                if( m_Years[dtAux.Year.ToString()] == null)
                {
                    m_Years.Add(dtAux.Year.ToString(), new Hashtable());
                    m_YearsOrder.Add(dtAux.Year.ToString());
                }

                // Months 1-3 go to Q1, 4-6 to Q2, 7-9 to Q3 and 10-12 to Q4.
                if(dtAux.Month < 4)
                    FillQuarter(m_Years, 1,dtAux);
                else if(dtAux.Month < 7)
                    FillQuarter(m_Years, 2,dtAux);
                else if(dtAux.Month < 10)
                    FillQuarter(m_Years, 3,dtAux);
                else
                    FillQuarter(m_Years, 4,dtAux);

                dtAux = dtAux.AddMonths(1);     
	        }
        }
        /// <summary>
        /// Creates the quarter's month table on demand, then records the month. The loop visits
        /// each month once, so the Add never meets a duplicate key.
        /// </summary>
        protected void FillQuarter(Hashtable htYears, int iQuart, DateTime dtAux)
        {
            Hashtable htTmp = new Hashtable(); //key: month , value: q1,etc       
            Hashtable htQrts = (Hashtable)(htYears[dtAux.Year.ToString()]);
            if( htQrts["Q"+ iQuart] == null)
                htQrts.Add("Q"+ iQuart, htTmp);
            htTmp = (Hashtable)(htQrts["Q" + iQuart]);
            htTmp.Add(dtAux.Month.ToString(), iQuart);
        }
        protected ArrayList FillMonths(Hashtable htQuarters, String sYear, int iQuarter, WPDateRangeFilterTO tnQuartNode , String sSelected)
        {
            ArrayList arrNodes = new ArrayList();
            // The range checks four numbers, for example 3..6 for Q2. A quarter's table holds only
            // its own months, so the bordering number, and 0 for Q1, never match.
            for (int i = ((iQuarter - 1) * 3); i <= (iQuarter * 3); i++)
            {
                if (htQuarters[i.ToString()] != null)
                {
                    // The name comes from the current UI culture, so the label follows the user's
                    // language.
                    String sMonth = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.GetMonthName(i);
                    // Builds a value like "<year>_Q2_M5".
                    String sValue = String.Format("{0}_Q{1}_M{2}", sYear, iQuarter, i);
                    
                    WPDateRangeFilterTO tnAux = new WPDateRangeFilterTO(
                                this.GetNextTreeIndex(),
                                tnQuartNode.getId(),
                                sMonth,
                                sValue,
                                EWPDateRangeNodeType.DATE,
                                false);
                    tnAux.setSelected(String.Equals(sSelected, tnAux.getNodeId()));
                    arrNodes.Add(tnAux);                  
                    
                }
            }
            return arrNodes;
        }

        private int GetNextTreeIndex()
        {
            m_treeIndex++;
            return m_treeIndex;
        }

        public ArrayList FillTreeView(String sSelected)
        {            
            ArrayList arrNodes = new ArrayList();   
            //ALL DATES folder
            int rootId = -1;
            // The All node is the root and has parent -1.
            WPDateRangeFilterTO tnAll = new WPDateRangeFilterTO(
                                this.GetNextTreeIndex(),
				                rootId, 
				                CResourceManager.RM.GetString("GA_FilterAll"), 
				                "",
				                EWPDateRangeNodeType.ALL,
				                false);

            tnAll.setSelected((sSelected != null) && (sSelected.Length == 0));
            arrNodes.Add(tnAll);
            // GetNextTreeIndex has just returned the All node's id, so every year node is placed
            // under All.
            rootId = this.m_treeIndex;
            foreach (string sYear in m_YearsOrder) 
            {    
                //year folder
                WPDateRangeFilterTO tnYearNode = new WPDateRangeFilterTO(
                                this.GetNextTreeIndex(),
                                rootId, 
					            CResourceManager.RM.GetString("GA_YEAR") + " " + sYear, 
					            sYear,
					            EWPDateRangeNodeType.YEAR,
					            false);
          		 
                tnYearNode.setSelected(String.Equals(sSelected, tnYearNode.getNodeId()));
                arrNodes.Add(tnYearNode);

                Hashtable htThisYear = (Hashtable)m_Years[sYear];

                if( htThisYear != null) {
                    // Quarters are emitted in order from 1 to 4, and only those that received at
                    // least one month appear.
                    for( int i = 1; i <= 4; i++) 
                    {
                        if (htThisYear["Q" + i] != null) {
                            String sQuartName = CResourceManager.RM.GetString("GA_QUART") + " " + i;
                            String sQuartValue = String.Format("{0}_{1}", sYear, "Q" + i);
									
                            // Unless this setting is exactly "1" (a missing setting included),
                            // months hang directly under the year and no quarter node is made.
                            // With "1", a quarter node sits between them.
                            if (ConfigurationManager.AppSettings["GraphicAnalysis.DateRangeByQuart"] != "1")
                            {
                                tnYearNode.setSelected(String.Equals(sSelected, tnYearNode.getNodeId()));
                                arrNodes.AddRange(FillMonths((Hashtable)htThisYear["Q" + i], sYear, i, tnYearNode, sSelected));
                            }
							else
							{
                            //quarter folder
                            WPDateRangeFilterTO tnQuartNode = new WPDateRangeFilterTO(
                                this.GetNextTreeIndex(),
                                tnYearNode.getId(),
							    sQuartName, 
							    sQuartValue,
							    EWPDateRangeNodeType.QUART,
							    false);
							    tnQuartNode.setSelected(String.Equals(sSelected, tnQuartNode.getNodeId()));
							    arrNodes.Add(tnQuartNode);
                            
							    arrNodes.AddRange(FillMonths((Hashtable)htThisYear["Q" + i], sYear, i, tnQuartNode , sSelected));
						    } 
                        }                                
                    }
                }                
            }
            return arrNodes;
        }

        /// <summary>
        /// Uses the selection stored by Page_Load, so the page must have loaded first.
        /// </summary>
        protected override ArrayList GetQueryData()
        {
            return FillTreeView(m_sSelectedValue);
        }

        protected override PrireNor.UI.WFBiz.WorkPortal.WPFolderTreeNode CreateNode(IWPFolder oWPNode, String sFolderLocation)
		{
			var sNodeText = String.Format("{0}", oWPNode.getName());

			String sImage = "cube.gif";
			// Every node must be a WPDateRangeFilterTO; any other IWPFolder makes this cast throw.
			WPDateRangeFilterTO tnAux = (WPDateRangeFilterTO)oWPNode;
			switch (tnAux.getNodeType())
			{
				case EWPDateRangeNodeType.ALL:
					sImage = "all.gif";
					break;
				case EWPDateRangeNodeType.YEAR:
					sImage = "year.gif";
					break;
				case EWPDateRangeNodeType.QUART:
					sImage = "quart.gif";
					break;
				case EWPDateRangeNodeType.DATE:
					sImage = "month.gif";
					break;
				// An unknown type leaves the image name empty, so the icon path ends at the
				// folder.
				default:
					sImage = String.Empty;
					break;
			}

			//Calculate relation path
			var oNode = new PrireNor.UI.WFBiz.WorkPortal.CWPDateRangeFilterTreeNode(sNodeText, this.GetWPHRef(oWPNode), "../../img/WorkPortal/Tree/" + sImage, sFolderLocation);
			// Copies the node id so the rendered node can be matched against the selected value.
			oNode.setNodeId(tnAux.getNodeId());
			return oNode;
		}
		
	    /// <summary>
	    /// Given a node, calculate the appropriate URL For navigation Purposes
	    /// </summary>
	    protected override String GetWPHRef(IWPFolder WPQuery)
        {
	        // The href does nothing when clicked, so selecting a node triggers no navigation.
	        return "void(0);";
	    }
        /// <summary>
        /// Date-range nodes get no context menu.
        /// </summary>
        protected override String GetNodeContextMenu() {
            return String.Empty;
        }
    }
}
