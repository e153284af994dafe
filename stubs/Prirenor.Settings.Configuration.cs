// Stand-in for the missing product library Prirenor.Settings.Configuration: the names of the appSettings
// that the server reads.
namespace Prirenor.Settings.Configuration
{
    public static partial class SettingKeys
    {
        /// <summary>The database connection string (MySqlConnector form in this stand-in).</summary>
        public const string DSNDB = "DSNDB";

        /// <summary>The kind of database (MariaDB).</summary>
        public const string PROVIDERTYPE = "PROVIDERTYPE";

        /// <summary>The folder where uploaded files go.</summary>
        public const string UploadPath = "UploadPath";
    }
}
