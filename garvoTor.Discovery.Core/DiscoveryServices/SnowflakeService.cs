using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using Snowflake.Data.Client;
using Snowflake.Data.Core;

namespace garvoTor.Discovery.Core.DiscoveryServices;

/// <summary>
/// Reads tables and views of one Snowflake schema with their columns and then marks primary key
/// columns from a second query.
/// </summary>
public class SnowflakeService : BaseService<SnowflakeModel>
{
    private readonly IConnectionStringBuilder<SnowflakeModel> _connectionStringBuilder;

    public SnowflakeService(IDiscoveryFileGenerator generator, IRepository<SnowflakeModel> repository,
        IMessenger messenger, IConnectionStringBuilder<SnowflakeModel> connectionStringBuilder) : base(generator,
        repository, messenger)
    {
        _connectionStringBuilder = connectionStringBuilder;
    }

    /// <summary>
    ///     Loads the data of an Snowflake data source and returns it as a <see cref="SourceSystemModel" />
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(SnowflakeModel model)
    {
        var sourceSystemModel = new SourceSystemModel(
            Guid.NewGuid().ToString(), model.Name, "Snowflake", "Snowflake");

        try
        {
            var connectionString = _connectionStringBuilder.BuildConnectionString(model);
            await using (var reader = await ExecuteTableReaderAsync(connectionString, model))
            {
                // An empty schema returns a model with no objects, and the primary key query is
                // skipped.
                if (!await reader.ReadAsync())
                {
                    return sourceSystemModel;
                }

                var tableSchema = reader.GetString(9); //TABLE_SCHEMA
                var tableName = reader.GetString(10); //TABLE_NAME
                var sourceObject = new SourceObjectModel(tableName, tableSchema);
                sourceObject.SourceFieldModels.Add(ProcessSnowflakeSourceFieldModel(reader));

                while (await reader.ReadAsync()) //Loop through resultset
                {
                    var newTableSchema = reader.GetString(9);
                    var newTableName = reader.GetString(10);
                    // Schema and name are compared concatenated, so "AB"+"C" and "A"+"BC" would
                    // count as the same object; the rows are sorted by schema and name, keeping
                    // each object's columns adjacent.
                    if (newTableSchema + newTableName != tableSchema + tableName)
                    {
                        sourceSystemModel.SourceObjectModels.Add(sourceObject);
                        tableSchema = newTableSchema;
                        tableName = newTableName;
                        sourceObject = new SourceObjectModel(tableName, tableSchema);
                    }

                    sourceObject.SourceFieldModels.Add(ProcessSnowflakeSourceFieldModel(reader));
                }

                sourceSystemModel.SourceObjectModels.Add(sourceObject);
            }

            // Key columns are read once the table reader has given back its pooled session; they
            // are found by table name alone, and only the first table with that name gets the
            // flag; keys of tables or columns not loaded are ignored.
            await using (var readerPkColumns = await ExecutePrimaryKeyReaderAsync(connectionString, model))
            {
                while (await readerPkColumns.ReadAsync())
                {
                    var tableName = (string)readerPkColumns["table_name"];
                    var table = sourceSystemModel.SourceObjectModels.Find(som => som.Name == tableName);
                    if (table != null)
                    {
                        string columnName = (string)readerPkColumns["column_name"];
                        var field = table.SourceFieldModels.Find(sfm => sfm.Name == columnName);
                        if (field != null)
                        {
                            field.IsPrimaryKey = true;
                        }
                    }
                }
            }
        }
        catch (DbException e)
        {
            Console.WriteLine("Error Message: {0}", e.Message);
            throw;
        }

        return sourceSystemModel;
    }

    /// <summary>
    ///     Executes a query and returns a db data reader
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="model"></param>
    /// <returns></returns>
    protected virtual async Task<DbDataReader> ExecuteTableReaderAsync(string connectionString, SnowflakeModel model)
    {
        var conn = CreateConnection(connectionString);

        // A failure before the reader is returned closes the connection here.
        try
        {
            await conn.OpenAsync();

            await using var cmd = conn.CreateCommand();

            // The database is selected first because the information schema query is not qualified
            // with a database name.
            cmd.CommandText = $"USE DATABASE {QuoteIdentifier(model.Database)}";

            await cmd.ExecuteNonQueryAsync();

            cmd.CommandText = @"SELECT c.COLUMN_NAME, c.IS_NULLABLE, c.DATA_TYPE, c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION, c.NUMERIC_PRECISION_RADIX, c.NUMERIC_SCALE, c.IS_IDENTITY, c.DATETIME_PRECISION, t.TABLE_SCHEMA, t.TABLE_NAME FROM INFORMATION_SCHEMA.TABLES t INNER JOIN INFORMATION_SCHEMA.COLUMNS c ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME WHERE t.TABLE_SCHEMA = ? ORDER BY t.TABLE_SCHEMA, t.TABLE_NAME, c.ORDINAL_POSITION, c.COLUMN_NAME";
            // Unquoted Snowflake names are stored in upper case, so the schema is upper-cased to
            // match; a quoted mixed-case schema would find no rows.
            cmd.Parameters.Add(new SnowflakeDbParameter("1", SFDataType.TEXT) { Value = model.Schema.ToUpper() });

            return await cmd.ExecuteReaderAsync(CommandBehavior.CloseConnection);
        }
        catch
        {
            await conn.DisposeAsync();
            throw;
        }
    }

    protected virtual async Task<DbDataReader> ExecutePrimaryKeyReaderAsync(string connectionString,
        SnowflakeModel model)
    {
        var conn = CreateConnection(connectionString);

        // A failure before the reader is returned closes the connection here.
        try
        {
            await conn.OpenAsync();

            await using var cmd = conn.CreateCommand();

            cmd.CommandText = $"SHOW PRIMARY KEYS IN SCHEMA {QuoteIdentifier(model.Database)}.{QuoteIdentifier(model.Schema)}";

            return await cmd.ExecuteReaderAsync(CommandBehavior.CloseConnection);
        }
        catch
        {
            await conn.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    ///     Returns the name as a Snowflake identifier: unquoted and already double-quoted identifiers are kept,
    ///     any other name is enclosed in double quotes
    /// </summary>
    /// <param name="identifier"></param>
    private static string QuoteIdentifier(string identifier)
    {
        // For example my_db stays as is, "My Db" stays as is, and My Db becomes "My Db" with any
        // inner quotes doubled; a null name becomes "".
        var name = identifier ?? string.Empty;
        if (Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_$]*$") || Regex.IsMatch(name, "^\"(?:[^\"]|\"\")+\"$"))
        {
            return name;
        }

        return "\"" + name.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    ///     Create a Snowflake connection to the database
    /// </summary>
    /// <param name="connectionString"></param>
    protected virtual DbConnection CreateConnection(string connectionString)
    {
        return new SnowflakeDbConnection { ConnectionString = connectionString };
    }

    /// <summary>
    ///     Processes the values of the data reader and returns a <see cref="SourceFieldModel" />
    /// </summary>
    /// <param name="reader"></param>
    private static SourceFieldModel ProcessSnowflakeSourceFieldModel(DbDataReader reader)
    {
        var name = reader.GetString(0); //COLUMN_NAME

        var datatype = reader.GetString(2).ToLower(); //DATA_TYPE
        var maxLength = reader.IsDBNull(3) ? string.Empty : reader.GetInt32(3).ToString(); //CHARACTER_MAXIMUM_LENGTH
        var precision = reader.IsDBNull(4) ? string.Empty : reader.GetInt32(4).ToString(); //NUMERIC_PRECISION
        var precisionTimestamp =
            reader.IsDBNull(8) ? string.Empty : reader.GetInt32(8).ToString(); //DATETIME_PRECISION
        // Timestamp types take their precision from DATETIME_PRECISION instead of
        // NUMERIC_PRECISION.
        precision = datatype.Contains("timestamp") ? precisionTimestamp : precision;
        var scale =
            reader.IsDBNull(6) ? string.Empty : reader.GetInt32(6).ToString(); //NUMERIC_SCALE


        var nullable = reader.GetString(1).Equals("YES"); //IS_NULLABLE
        // The primary key flag starts from IS_IDENTITY and may be set later by the primary key
        // query.
        var isPrimaryKey = reader.GetString(7).Equals("YES"); //IS_IDENTITY
        return new SourceFieldModel(name, new Datatype(datatype, maxLength, precision, scale, nullable), isPrimaryKey);
    }
}
