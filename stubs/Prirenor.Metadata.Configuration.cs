// Stand-in for the missing product library Prirenor.Metadata.Configuration: the project's information
// (environment, project name, version...), read from the BIZAGIINFO table of the database (DSNDB).
using System;
using System.Collections.Generic;
using System.Data;
using Prirenor.DA;
using Prirenor.Injection.Attributes;

namespace Prirenor.Metadata.Configuration
{
    /// <summary>The keys of the BIZAGIINFO table (infoKey).</summary>
    public enum PrirenorInfoKeys
    {
        Environment,
        CurrentEnvironment,
        PrirenorEnvironmentType,
        ProjectName,
        VersionClass,
        CreationDate,
        CreationBy,
        InternalId,
        AvoidProjectVersionUpgrade,
        LastUpdateDateAndTime,
        CustomXml,
        MaintenanceMode,
        DualReleaseEnabled,
        PrirenorMetadataVersion
    }

    public partial interface IPrirenorInfoManager
    {
        /// <summary>The value of the key; null when the table has none.</summary>
        string GetValue(PrirenorInfoKeys key);

        /// <summary>Sets the value of the key.</summary>
        void SetValue(PrirenorInfoKeys key, string value);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class PrirenorInfoManager : IPrirenorInfoManager
    {
        public string GetValue(PrirenorInfoKeys key)
        {
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                var table = provider.RunQuery("SELECT infoValue FROM BIZAGIINFO WHERE infoKey = @key", "BIZAGIINFO",
                    new Dictionary<string, object> { { "key", key.ToString() } }).Tables["BIZAGIINFO"];
                return table.Rows.Count == 0 || table.Rows[0][0] == DBNull.Value ? null : Convert.ToString(table.Rows[0][0]);
            }
        }

        public void SetValue(PrirenorInfoKeys key, string value)
        {
            using (var provider = CDataServiceFactory.getDatabaseFactory().createDataProvider())
            {
                provider.RunNonQuery("INSERT INTO BIZAGIINFO (infoKey, infoValue) VALUES (@key, @value) ON DUPLICATE KEY UPDATE infoValue = @value",
                    new Dictionary<string, object> { { "key", key.ToString() }, { "value", value } });
            }
        }
    }
}
