/*
 * Discovers the base tables of one MySQL or MariaDB database and returns them as source objects
 * whose fields describe each column. LoadSourceSystemDataAsync builds a connection string, then
 * gets from ExecuteReaderAsync the server version and a reader over INFORMATION_SCHEMA rows
 * ordered by schema, table and column position. It groups consecutive rows into one object per
 * table, with ProcessSourceField mapping each row to a field. The reader owns the connection, so
 * disposing it closes the connection.
 */
using System.Data;
using System.Data.Common;
using MySqlConnector;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public class MySqlService : BaseService<MySqlModel>
{
    /// <summary>
    /// Turns the MySqlModel into the connection string that ExecuteReaderAsync opens.
    /// </summary>
    private readonly IConnectionStringBuilder<MySqlModel> _connectionStringBuilder;

    /// <summary>
    /// Creates a new instance of <see cref="MySqlService"/>.
    /// </summary>
    /// <param name="generator">Generator of discovery-file content.</param>
    /// <param name="repository">Source-model repository used for persistence.</param>
    /// <param name="messenger">Message broker used to publish service events.</param>
    /// <param name="connectionStringBuilder">Builds a MySQL connection string from the discovery model.</param>
    public MySqlService(IDiscoveryFileGenerator generator, IRepository<MySqlModel> repository, IMessenger messenger, IConnectionStringBuilder<MySqlModel> connectionStringBuilder) : base(generator, repository, messenger)
    {
        _connectionStringBuilder = connectionStringBuilder;
    }

    /// <inheritdoc />
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(MySqlModel model)
    {
        string connectionString = _connectionStringBuilder.BuildConnectionString(model);
        var (version, reader) = await ExecuteReaderAsync(connectionString, model);

        // Disposing the reader also closes the connection, since the reader was opened with
        // CommandBehavior.CloseConnection.
        await using var dataReader = reader;
        string dbType = "MySQL";
        // Version text containing MariaDB, matched case-sensitively, labels the system MariaDB; a
        // null version or any other text keeps MySQL.
        if (version != null && version.Contains("MariaDB"))
        {
            dbType = "MariaDB";
        }
        SourceSystemModel sourceSystemModel = new(Guid.NewGuid().ToString(), model.Name, dbType, dbType);

        // A database with no base tables yields a system with no objects.
        if (!await dataReader.ReadAsync())
        {
            return sourceSystemModel;
        }

        string tableSchema = dataReader.GetString(0);
        string tableName = dataReader.GetString(1);
        SourceObjectModel sourceObject = new(tableName, tableSchema);
        sourceObject.SourceFieldModels.Add(ProcessSourceField(dataReader));

        while (await dataReader.ReadAsync())
        {
            string newTableSchema = dataReader.GetString(0);
            string newTableName = dataReader.GetString(1);
            // Rows arrive sorted by schema and table, so a change in the concatenated names closes
            // the current object and starts the next; rows for app.users, app.users, app.orders
            // give two objects.
            if (newTableSchema + newTableName != tableSchema + tableName)
            {
                sourceSystemModel.SourceObjectModels.Add(sourceObject);
                tableSchema = newTableSchema;
                tableName = newTableName;
                sourceObject = new(tableName, tableSchema);
            }
            sourceObject.SourceFieldModels.Add(ProcessSourceField(dataReader));
        }
        // The last table is added after the loop, since no following row triggers its addition.
        sourceSystemModel.SourceObjectModels.Add(sourceObject);

        return sourceSystemModel;
    }

    /// <summary>
    /// Being virtual, this method and CreateConnection can be overridden in a derived class to
    /// supply another connection or reader.
    /// </summary>
    protected virtual async Task<(string?, DbDataReader)> ExecuteReaderAsync(string connectionString, MySqlModel model)
    {
        var connection = CreateConnection(connectionString);
        // A failure before the reader is returned closes the connection here.
        try
        {
            await connection.OpenAsync();

            await using var commandIsMariaDb = connection.CreateCommand();
            commandIsMariaDb.CommandText = "select version();";

            DbDataReader dataReader;
            // SELECT version() runs first on the same connection; a non-string result gives null.
            string? version = await commandIsMariaDb.ExecuteScalarAsync() as string;
            await using (var command = connection.CreateCommand())
            {
                command.CommandText = @"SELECT t.TABLE_SCHEMA, t.TABLE_NAME, c.COLUMN_NAME, c.IS_NULLABLE, c.DATA_TYPE, c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION, c.NUMERIC_SCALE, CASE WHEN c.COLUMN_KEY = 'PRI' THEN 'YES' ELSE 'NO' END IS_PRIMARY_KEY FROM INFORMATION_SCHEMA.TABLES t LEFT OUTER JOIN INFORMATION_SCHEMA.COLUMNS c ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME WHERE t.TABLE_TYPE = 'BASE TABLE' and t.TABLE_SCHEMA = @p0 ORDER BY t.TABLE_SCHEMA, t.TABLE_NAME, c.ORDINAL_POSITION";
                // The database name is bound as parameter p0, so only tables in that schema are
                // returned.
                command.Parameters.Add(new MySqlParameter("p0", model.Database));
                // The command is disposed when this block ends, but the reader stays open and
                // closes the connection when it is disposed.
                dataReader = await command.ExecuteReaderAsync(CommandBehavior.CloseConnection);
            }

            // From here on the caller's reader is the only owner of the open connection.
            return (version, dataReader);
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    protected virtual DbConnection CreateConnection(string connectionString)
    {
        return new MySqlConnection(connectionString);
    }

    /// <summary>
    /// Reads one row by column position, matching the SELECT order: 2 name, 3 IS_NULLABLE, 4
    /// DATA_TYPE, 5 maximum length, 6 precision, 7 scale, 8 primary-key flag.
    /// </summary>
    internal static SourceFieldModel ProcessSourceField(IDataReader reader)
    {
        string fieldName = reader.GetString(2);
        string dataType = reader.GetString(4).ToLower();
        string maxLength = string.Empty;
        if (!reader.IsDBNull(5))
        {
            // A length above Int32.MaxValue, e.g. 4294967295, is recorded as max; smaller lengths
            // become their number as text, and a null length stays empty.
            if (reader.GetInt64(5) > Int32.MaxValue)
            {
                maxLength = "max";
            }
            else
            {
                maxLength = reader.GetInt32(5).ToString();
            }
        }
        string precision = reader.IsDBNull(6) ? string.Empty : reader.GetInt32(6).ToString();
        string scale = reader.IsDBNull(7) ? string.Empty : reader.GetInt32(7).ToString();
        // Each flag is true only for the exact uppercase text YES.
        bool isNullable = reader.GetString(3).Equals("YES");
        bool isPrimaryKey = reader.GetString(8).Equals("YES");

        return new SourceFieldModel(fieldName, new Datatype(dataType, maxLength, precision, scale, isNullable), isPrimaryKey);
    }
}
