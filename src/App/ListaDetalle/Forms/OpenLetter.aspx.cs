/*
 * Replaces the inherited load handler, so each load only calls OpenLetter.
 */
using System;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle.Forms
{
	public class OpenLetter : CLetter
	{
		protected override void Page_Load(object sender, System.EventArgs e)
		{
			this.OpenLetter();
		}
	}
}
