// Stand-in for the missing product library PrireNor.Web.Interfaces.Authentication.Options: the options
// of the configured authenticators, read from appSettings named "<OptionsType>.<Property>" (a
// property that is not text, number or flag is read as JSON, e.g. MultipleOptions.Authenticators).
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Newtonsoft.Json;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Authentication.Options
{
    public partial interface IOptionsManager
    {
        T GetOptions<T>() where T : class, new();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class OptionsManager : IOptionsManager
    {
        public T GetOptions<T>() where T : class, new()
        {
            return Read<T>();
        }

        /// <summary>A T filled from the appSettings "T.Property".</summary>
        public static T Read<T>() where T : class, new()
        {
            var options = new T();
            var settings = Prirenor.Settings.CSettingsFactory.Settings;
            foreach (var property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite)
                {
                    continue;
                }
                var value = settings[typeof(T).Name + "." + property.Name];
                if (value == null)
                {
                    continue;
                }
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                object converted;
                if (type == typeof(string))
                {
                    converted = value;
                }
                else if (type.IsEnum)
                {
                    converted = Enum.Parse(type, value, true);
                }
                else if (type.IsPrimitive || type == typeof(decimal))
                {
                    converted = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    converted = JsonConvert.DeserializeObject(value, property.PropertyType);
                }
                property.SetValue(options, converted);
            }
            return options;
        }
    }
}
