/*
 * Localization web service over CWSLocalization that adds only designer-style component handling;
 * since components is never assigned, Dispose just forwards to the base.
 */
using System.ComponentModel;
using PrireNor.Web.Services;
using PrireNor.Web.Services.WCF;

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for Localization
    /// </summary>
    public class Localization : CWSLocalization
    {
        private IContainer components;

        public Localization()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

}
