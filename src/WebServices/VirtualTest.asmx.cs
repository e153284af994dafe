/*
 * Web service over CWSVirtualTest with designer-style component handling only; components is never
 * assigned, so Dispose reduces to the base call.
 */
using System.ComponentModel;
using PrireNor.Web.Services;

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for VirtualTest
    /// </summary>
    public class VirtualTest : CWSVirtualTest
    {
        private IContainer components;

        public VirtualTest()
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
