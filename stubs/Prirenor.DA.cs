// Stand-in for the missing product library Prirenor.DA: the data provider. It hands every query on to
// MariaDB/MySQL through MySqlConnector, at the connection string of the DSNDB setting (or the one given
// in a CConfiguration). Queries written for the product's SQL Server dialect with "SELECT TOP n" are
// run with "LIMIT n"; procedures that take table-typed parameters get their tables as temporary tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using Prirenor.DA.Defs;
using Prirenor.Settings;

namespace Prirenor.DA.Defs
{
    /// <summary>The kinds of database the data provider knows.</summary>
    public enum ProviderType
    {
        MySql,
        MariaDB,
        SqlServer,
        Oracle
    }
}

namespace Prirenor.DA
{
    /// <summary>Which database to reach: a provider type and a connection string.</summary>
    public partial class CConfiguration
    {
        /// <summary>The configuration of the PROVIDERTYPE and DSNDB settings.</summary>
        public CConfiguration()
            : this(CSettingsFactory.Settings["PROVIDERTYPE"], CSettingsFactory.Settings["DSNDB"])
        {
        }

        public CConfiguration(string providerType, string connectionString)
        {
            ProviderTypeName = providerType;
            ConnectionString = connectionString;
        }

        /// <summary>The configuration of the settings, read afresh.</summary>
        public static CConfiguration DefaultConfiguration => new CConfiguration();

        public string ProviderTypeName { get; }

        public string ConnectionString { get; }

        /// <summary>The provider type named by the setting; MariaDB when it names none this stand-in knows.</summary>
        public ProviderType ProviderType
        {
            get
            {
                ProviderType type;
                return System.Enum.TryParse(ProviderTypeName ?? string.Empty, true, out type) ? type : ProviderType.MariaDB;
            }
        }
    }

    /// <summary>One connection to the database, with an optional transaction.</summary>
    public partial interface IDataProvider : IDisposable
    {
        int CommandTimeout { get; set; }

        bool DisablePropertiesForDeployment { get; set; }

        bool InTransaction { get; }

        DataSet RunQuery(string query, string tableName);

        /// <summary>Runs a query whose values are parameters (@name).</summary>
        DataSet RunQuery(string query, string tableName, IDictionary<string, object> parameters);

        /// <summary>Runs a statement whose values are parameters (@name); gives the rows affected.</summary>
        int RunNonQuery(string statement, IDictionary<string, object> parameters);

        void BeginTransaction();

        void Commit();

        void Rollback(bool closeConnection);

        void RunCustomTypesProc(string procedureName, DataSet parameters);
    }

    /// <summary>Creates data providers.</summary>
    public partial class CDataServiceFactory
    {
        private static readonly CDataServiceFactory _instance = new CDataServiceFactory();

        public static CDataServiceFactory getDatabaseFactory()
        {
            return _instance;
        }

        /// <summary>A provider on the configuration of the settings (DSNDB).</summary>
        public IDataProvider createDataProvider()
        {
            return createDataProvider(CConfiguration.DefaultConfiguration);
        }

        public IDataProvider createDataProvider(CConfiguration configuration)
        {
            return new MySqlDataProvider(configuration ?? CConfiguration.DefaultConfiguration);
        }
    }

    /// <summary>The data provider on MariaDB/MySQL (MySqlConnector). The connection opens on first use.</summary>
    public partial class MySqlDataProvider : IDataProvider
    {
        private static readonly Regex TopPattern = new Regex(@"^(\s*SELECT\s+)TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);

        private readonly CConfiguration _configuration;
        private MySqlConnection _connection;
        private MySqlTransaction _transaction;

        public MySqlDataProvider(CConfiguration configuration)
        {
            if (string.IsNullOrEmpty(configuration.ConnectionString))
            {
                throw new InvalidOperationException("No database connection string: set the DSNDB setting.");
            }
            _configuration = configuration;
        }

        public int CommandTimeout { get; set; } = 30;

        /// <summary>Kept for the callers; this stand-in has no properties that deployment would disable.</summary>
        public bool DisablePropertiesForDeployment { get; set; }

        public bool InTransaction => _transaction != null;

        private MySqlConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    // The provider keeps its own transactions (BeginTransaction/Commit/Rollback): it does not
                    // enlist in an ambient System.Transactions transaction that a thread of the host may carry.
                    _connection = new MySqlConnection(new MySqlConnectionStringBuilder(_configuration.ConnectionString) { AutoEnlist = false }.ConnectionString);
                    _connection.Open();
                }
                return _connection;
            }
        }

        /// <summary>
        /// Rewrites the SQL Server form "SELECT TOP n ..." of a single statement into "SELECT ... LIMIT n".
        /// </summary>
        public static string TranslateSql(string query)
        {
            var match = TopPattern.Match(query);
            if (!match.Success)
            {
                return query;
            }
            return match.Groups[1].Value + query.Substring(match.Length).TrimEnd().TrimEnd(';') + " LIMIT " + match.Groups[2].Value;
        }

        private MySqlCommand NewCommand(string text)
        {
            return new MySqlCommand(text, Connection, _transaction) { CommandTimeout = CommandTimeout };
        }

        public DataSet RunQuery(string query, string tableName)
        {
            var dataSet = new DataSet();
            using (var command = NewCommand(TranslateSql(query)))
            using (var adapter = new MySqlDataAdapter(command))
            {
                adapter.Fill(dataSet, string.IsNullOrEmpty(tableName) ? "Table" : tableName);
            }
            return dataSet;
        }

        public DataSet RunQuery(string query, string tableName, IDictionary<string, object> parameters)
        {
            var dataSet = new DataSet();
            using (var command = NewCommand(TranslateSql(query)))
            using (var adapter = new MySqlDataAdapter(command))
            {
                AddParameters(command, parameters);
                adapter.Fill(dataSet, string.IsNullOrEmpty(tableName) ? "Table" : tableName);
            }
            return dataSet;
        }

        public int RunNonQuery(string statement, IDictionary<string, object> parameters)
        {
            using (var command = NewCommand(statement))
            {
                AddParameters(command, parameters);
                return command.ExecuteNonQuery();
            }
        }

        private static void AddParameters(MySqlCommand command, IDictionary<string, object> parameters)
        {
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                var value = parameter.Value is Guid ? parameter.Value.ToString() : parameter.Value;
                command.Parameters.AddWithValue(parameter.Key.StartsWith("@") ? parameter.Key : "@" + parameter.Key, value ?? DBNull.Value);
            }
        }

        public void BeginTransaction()
        {
            if (_transaction == null)
            {
                _transaction = Connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("No transaction is open.");
            }
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        public void Rollback(bool closeConnection)
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction.Dispose();
                _transaction = null;
            }
            if (closeConnection)
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Runs a procedure whose parameters are tables: each table of the data set becomes a temporary
        /// table named after its "attributeName" extended property (else the table's name), holding the
        /// table's rows; then the procedure is called with no arguments and the temporary tables dropped.
        /// </summary>
        public void RunCustomTypesProc(string procedureName, DataSet parameters)
        {
            var created = new List<string>();
            try
            {
                foreach (DataTable table in parameters.Tables)
                {
                    var name = Quote((table.ExtendedProperties["attributeName"] as string) ?? table.TableName);
                    Execute("DROP TEMPORARY TABLE IF EXISTS " + name);
                    Execute("CREATE TEMPORARY TABLE " + name + " ("
                        + string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName) + " " + SqlType(c.DataType)))
                        + ")");
                    created.Add(name);
                    var insert = "INSERT INTO " + name + " ("
                        + string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName)))
                        + ") VALUES ("
                        + string.Join(", ", table.Columns.Cast<DataColumn>().Select((c, i) => "@p" + i))
                        + ")";
                    foreach (DataRow row in table.Rows)
                    {
                        using (var command = NewCommand(insert))
                        {
                            for (var i = 0; i < table.Columns.Count; i++)
                            {
                                var value = row[i];
                                command.Parameters.AddWithValue("@p" + i, value is Guid ? value.ToString() : value);
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                }
                using (var call = NewCommand(Quote(procedureName)))
                {
                    call.CommandType = CommandType.StoredProcedure;
                    call.ExecuteNonQuery();
                }
            }
            finally
            {
                if (_connection != null && _connection.State == ConnectionState.Open)
                {
                    foreach (var name in created)
                    {
                        Execute("DROP TEMPORARY TABLE IF EXISTS " + name);
                    }
                }
            }
        }

        private void Execute(string sql)
        {
            using (var command = NewCommand(sql))
            {
                command.ExecuteNonQuery();
            }
        }

        private static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        private static string SqlType(Type type)
        {
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) return "INT";
            if (type == typeof(long)) return "BIGINT";
            if (type == typeof(bool)) return "TINYINT(1)";
            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(decimal)) return "DECIMAL(19,4)";
            if (type == typeof(double) || type == typeof(float)) return "DOUBLE";
            if (type == typeof(Guid)) return "VARCHAR(36)";
            if (type == typeof(byte[])) return "LONGBLOB";
            return "LONGTEXT";
        }

        private void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        public void Dispose()
        {
            if (_transaction != null)
            {
                Rollback(false);
            }
            CloseConnection();
        }
    }
}

namespace Prirenor.DA.Defs
{
    /// <summary>The data types of entity attributes.</summary>
    public enum EDataType
    {
        Unknown, Text, ShortText, MediumText, LiteText, Alfanumeric, Char, Memo, Multilingual,
        Int, Integer, SmallInt, SmallInteger, BigInt, BigInteger, Numeric, Decimal, Real, Float, Currency, OracleNumber,
        Bool, Boolean, TypeBool, Date, ADate, DateTime, Datetime, SmallDateTime, Guid,
        Blob, Image, File, Multioption, OptionMultiple,
        Int8, Int16, Int32, Int64,

        // Other names of the same types: plain text and money, as entity attributes name them.
        String = Text,
        vbText = Text,
        Money = Currency,
        Files = File
    }
}
