// Stand-in for the missing product library Prirenor.Configuration (file named .Keys: PrireNor.Configuration.cs
// differs only in case): the configuration keys that the serializers read (appSettings, through Prirenor.Settings).
namespace Prirenor.Configuration
{
    public static partial class ConfigurationKeys
    {
        public const string ShowFeedbackForAllAsyncWorkitems = "ShowFeedbackForAllAsyncWorkitems";
    }
}
