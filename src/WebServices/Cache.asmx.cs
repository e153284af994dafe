/*
 * Cache web service classes: Cache adds designer-style component disposal over CWSCache, the host
 * factory is typed to ISecureCacheSOA, and SecureCacheSOA inherits CWSCache with no members of its
 * own.
 */
using System.ComponentModel;
using PrireNor.Web.Services;
using PrireNor.Web.Services.WCF;

namespace PrivaTo.WebServices
{
    /// <summary>
    /// Summary description for Cache
    /// </summary>
    public class Cache : CWSCache
    {
        private IContainer components;

        public Cache()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so this only forwards to the base
            // Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    ///Service Factory for custom creation
    public class CacheServiceHostFactory : PrirenorServiceHostFactoryBase<ISecureCacheSOA>
    {
    }


    /// <summary>
    /// Summary description for SecureCacheSOA.
    /// </summary>
    public class SecureCacheSOA : CWSCache
    {
    }
}
