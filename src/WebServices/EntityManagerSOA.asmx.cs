/*
 * Entity manager service classes over CEntitySOAWrapper: EntityManagerSOA adds designer-style
 * component disposal, the host factory is typed to ISecureEntityManagerSOA, and
 * SecureEntityManagerSOA inherits the wrapper with no members of its own.
 */
using System.ComponentModel;
using PrireNor.Web.Services;
using PrireNor.Web.Services.WCF;

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for EntityManagerSOA.
    /// </summary>
    public class EntityManagerSOA : CEntitySOAWrapper
    {
        private IContainer components;

        public EntityManagerSOA()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned here, so disposal reduces to the base call.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    ///Service Factory
    public class EntityManagerServiceHostFactory : PrirenorServiceHostFactoryBase<ISecureEntityManagerSOA>
    {
    }

    /// <summary>
    /// Summary description for SecureEntityManagerSOA.
    /// </summary>
    public class SecureEntityManagerSOA : CEntitySOAWrapper
    {
    }
}
