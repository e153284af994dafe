// Stand-in for the missing product library Prirenor.Interfaces.Multilanguage: the language services
// (the active languages, from the language store of Prirenor.Metadata.Multilanguage).
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Multilanguage;

namespace Prirenor.Interfaces.Multilanguage
{
    public partial interface ILanguageServicesFacade
    {
        List<Language> GetActiveLanguages();
    }

    public partial interface ILanguageServicesHelperFactory
    {
        ILanguageServicesFacade GetInstance(LanguagePersistenceType persistenceType);
    }

    public partial class LanguageServicesFacade : ILanguageServicesFacade
    {
        public LanguageServicesFacade(LanguagePersistenceType persistenceType)
        {
            PersistenceType = persistenceType;
        }

        public LanguagePersistenceType PersistenceType { get; }

        public List<Language> GetActiveLanguages()
        {
            return LanguageCatalog.Languages().Where(l => l.Enabled).ToList();
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LanguageServicesHelperFactory : ILanguageServicesHelperFactory
    {
        public ILanguageServicesFacade GetInstance(LanguagePersistenceType persistenceType)
        {
            return new LanguageServicesFacade(persistenceType);
        }
    }
}
