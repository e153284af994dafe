/*
 * Builds the form modeler's list of active languages as a successful response with one parameter
 * per language, keyed by the language code. The constructor picks the facade for the source
 * persistence type. Execute creates the response and BuildLanguages fills it, looking up each
 * language's culture to report whether its script is written right to left.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Prirenor.Interfaces.Multilanguage;
using Prirenor.Metadata.Multilanguage;
using PrivaTo.Rest.Controllers.FormModeler.Logic.Actions;
using PrivaTo.Rest.Controllers.FormModeler.Model;


namespace PrivaTo.Rest.Controllers.FormModeler.Logic.Actions
{
    internal class GetAvailableLanguages : IFormsModelerAction
    {

        private readonly ILanguageServicesFacade _languageServicesFacade;

        public GetAvailableLanguages(ILanguageServicesHelperFactory languageServiceFacadeFactory)
        {
            // The facade is chosen once here, so every request reads languages from the source
            // store.
            _languageServicesFacade = languageServiceFacadeFactory.GetInstance(LanguagePersistenceType.Source);
        }

        public BasResponse Execute(BasRequest args)
        {
            var response = new BasResponse()
            {
                ActionType = args.ActionType,
                Result = new Result
                {
                    Success = true
                }
            };

            BuildLanguages(response);

            return response;
        }

        private void BuildLanguages(BasResponse response)
        {
            foreach (Language language in GetLanguages())
            {
                // Languages without a code are skipped, because the code serves as the parameter
                // key, the culture name and the "key" field.
                if (language.Code != null)
                {
                    // The placeholders are filled by plain text replacement rather than
                    // string.Format, so the literal braces of the JSON object need no escaping.
                    var json = new StringBuilder("{\"displayname\": \"{0}\", \"IsRightToLeft\": \"{1}\", \"key\": \"{2}\"}");
                    CultureInfo culture = GetCultureInfo(language.Code);
                    response.Result.Parameters.Add(new BasParameterItem
                    {
                        Key = language.Code,
                        Value = json.Replace("{0}", language.DisplayName)
                            .Replace("{1}", culture.TextInfo.IsRightToLeft.ToString())
                            .Replace("{2}", language.Code).ToString()
                    });
                }
            }

        }

        /// <summary>
        /// Resolves a culture through a fallback chain: the full name, then the part before the
        /// first hyphen, then English. For example, an unknown "xx-YY" tries "xx" and, if that also
        /// fails, yields "en". A failing name with no hyphen goes straight to "en".
        /// </summary>
        private CultureInfo GetCultureInfo(string name)
        {

            CultureInfo culture;
            try
            {
                culture = new CultureInfo(name);
            }
            catch
            {
                char[] hyphenDelimiter = { '-' };
                string[] splitedName = name.Split(hyphenDelimiter);
                if (splitedName.Length > 1)
                {
                    try
                    {
                        culture = new CultureInfo(splitedName[0]);
                    }
                    catch
                    {
                        culture = new CultureInfo("en");
                    }
                }
                else
                {
                    culture = new CultureInfo("en");
                }

            }

            return culture;
        }

        public List<Language> GetLanguages()
        {
            return _languageServicesFacade.GetActiveLanguages();
        }
    }
}
