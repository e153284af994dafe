// Stand-in for the missing product library PrireNor.EntityManager.Interfaces.CustomSource: a custom data
// provider (a class of a registered assembly) that can open and close its connection.
using System.Collections.Specialized;

namespace PrireNor.EntityManager.Interfaces.CustomSource
{
    public partial interface ICustomProviderDA
    {
        /// <summary>The provider's settings of the current environment.</summary>
        HybridDictionary Settings { get; set; }

        void OpenConnection();

        void CloseConnection();
    }
}
