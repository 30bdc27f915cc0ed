/*
 * Reads the column catalog of one Oracle schema into a source system model, with one object per
 * table, view or synonym. LoadSourceSystemDataAsync builds the connection string and a single
 * catalog query, then streams the rows through ExecuteReaderAsync, which gets its connection from
 * CreateConnection. The rows arrive sorted by owner, object name and column position, so each run
 * of rows with the same name becomes one object. ProcessSourceFieldModel maps each row to a field
 * with a normalized type name.
 */
using System.Data;
using System.Data.Common;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using Oracle.ManagedDataAccess.Client;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public class OracleService : BaseService<OracleModel>
{
    private readonly IConnectionStringBuilder<OracleModel> _connectionStringBuilder;

    public OracleService(IDiscoveryFileGenerator generator, IRepository<OracleModel> repository, IMessenger messenger,
        IConnectionStringBuilder<OracleModel> connectionStringBuilder) : base(generator, repository, messenger)
    {
        _connectionStringBuilder = connectionStringBuilder;
    }

    /// <summary>
    ///     Loads the data of an Oracle data source and returns it as a <see cref="SourceSystemModel" />
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(OracleModel model)
    {
        // A new random identifier is made on each call, so loading the same source twice gives two
        // different system ids.
        var sourceSystemModel = new SourceSystemModel(
            Guid.NewGuid().ToString(), model.Name, "Oracle", "Oracle");

        var connectionString = _connectionStringBuilder.BuildConnectionString(model);

        // Single quotes are doubled because the schema is pasted into string literals in the
        // query; for example O'HR becomes O''HR.
        var schema = model.Schema?.Replace("'", "''");

        // Tables and views owned by the schema, and synonyms owned by it (resolved to their target
        // owner and table), are joined to their columns, and a synonym keeps its own name through
        // COALESCE. The first column echoes the schema text as given, not the catalog owner.
        // is_primary_key is YES when the column belongs to a constraint of type P. The sort keeps
        // each object's rows together in column order, which the loop below relies on.
        var query =
            $"SELECT \r\n    '{schema}',\r\n    COALESCE(synonym_name, t.table_name) AS table_name, \r\n    c.column_name, \r\n    c.nullable, \r\n    c.data_type, \r\n    c.char_length, \r\n    c.data_precision, \r\n    c.data_scale, \r\n    CASE \r\n        WHEN EXISTS (\r\n            SELECT 1 \r\n            FROM all_cons_columns cc \r\n            JOIN all_constraints ac \r\n            ON cc.owner = ac.owner \r\n            AND cc.constraint_name = ac.constraint_name \r\n            WHERE c.owner = cc.owner \r\n            AND c.table_name = cc.table_name \r\n            AND c.column_name = cc.column_name \r\n            AND ac.constraint_type = 'P'\r\n        ) THEN 'YES' \r\n        ELSE 'NO' \r\n    END AS is_primary_key,\r\n    c.char_used\r\nFROM \r\n    (\r\n    SELECT owner, table_name, NULL as synonym_name FROM all_tables WHERE upper(owner) = upper('{schema}')\r\n    UNION ALL\r\n    SELECT owner, view_name AS table_name, NULL as synonym_name FROM all_views WHERE upper(owner) = upper('{schema}')\r\n    UNION ALL\r\n    SELECT table_owner as owner, table_name, synonym_name FROM all_synonyms WHERE upper(owner) = upper('{schema}')\r\n    ) t \r\nJOIN \r\n    all_tab_columns c \r\nON \r\n    t.owner = c.owner \r\n    AND t.table_name = c.table_name\r\nORDER BY \r\n    t.owner, COALESCE(synonym_name, t.table_name), c.column_id";
            

        await using var reader = await ExecuteReaderAsync(connectionString, query);

        // These hold the object being filled. A change of name or schema between consecutive rows
        // closes it and starts the next one, and starting from empty strings makes the first row
        // open an object.
        var currentTable = string.Empty;
        var currentOwner = string.Empty;
        SourceObjectModel? sourceObject = null;

        while (await reader.ReadAsync())
        {
            var tableOwner = reader.GetString(0); // Index 0: Owner (Schema)
            var tableName = reader.GetString(1); // Index 1: Table Name

            if (tableName != currentTable || tableOwner != currentOwner)
            {
                if (sourceObject != null)
                {
                    // A finished object is added only when the next one starts, so the last object
                    // needs the add after the loop.
                    sourceSystemModel.SourceObjectModels.Add(sourceObject);
                }

                currentTable = tableName;
                currentOwner = tableOwner;

                sourceObject = new SourceObjectModel(tableName, tableOwner);
            }

            var field = ProcessSourceFieldModel(reader);
            sourceObject?.SourceFieldModels.Add(field);
        }

        // With no rows sourceObject stays null, and the model is returned with no objects.
        if (sourceObject != null)
        {
            sourceSystemModel.SourceObjectModels.Add(sourceObject);
        }

        return sourceSystemModel;
    }

    /// <summary>
    ///     Executes a query and returns a db data reader
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="query"></param>
    protected virtual async Task<DbDataReader> ExecuteReaderAsync(string connectionString, string query)
    {
        // CloseConnection ties the connection to the returned reader, so disposing the reader
        // closes it; a failure before the reader is returned closes it here.
        var connection = CreateConnection(connectionString);
        try
        {
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = query;
            return await command.ExecuteReaderAsync(CommandBehavior.CloseConnection);
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    ///     Create a connection to the database
    /// </summary>
    /// <param name="connectionString"></param>
    protected virtual DbConnection CreateConnection(string connectionString)
    {
        return new OracleConnection(connectionString);
    }

    /// <summary>
    ///     Processes the values of the data reader and returns a <see cref="SourceFieldModel" />
    /// </summary>
    /// <param name="reader"></param>
    private static SourceFieldModel ProcessSourceFieldModel(DbDataReader reader)
    {
        // Columns are read by ordinal: 2 name, 3 nullable flag, 4 type, 5 char length, 6
        // precision, 7 scale, 8 primary key YES/NO, 9 char_used.
        var name = reader.GetString(2);

        var datatype = reader.GetString(4).ToLower();
        // A zero length is treated like a missing one, so only nonzero lengths are kept.
        var maxLength = reader.IsDBNull(5) || reader.GetInt32(5) == 0 ? string.Empty : reader.GetInt32(5).ToString();
        var precision = reader.IsDBNull(6) ? string.Empty : reader.GetInt32(6).ToString();
        var scale = reader.IsDBNull(7) ? string.Empty : reader.GetInt32(7).ToString();

        // A NUMBER without a declared precision gets 38, and its scale stays as read.
        if (datatype.Equals("number") && reader.IsDBNull(6))
        {
            precision = "38";
        }
        else if (datatype.StartsWith("timestamp(", StringComparison.CurrentCultureIgnoreCase))
        {
            // The bracketed part is cut out wherever it sits: timestamp(6) with time zone has '('
            // at 9 and ')' at 11, so Remove(9, 3) leaves timestamp with time zone. The value read
            // as scale then becomes the precision.
            var openParenIndex = datatype.IndexOf('(');
            var closeParenIndex = datatype.IndexOf(')');
            datatype = datatype.Remove(openParenIndex, closeParenIndex - openParenIndex + 1);

            precision = scale;
            scale = string.Empty;
        }

        // char_used C gives varchar2(char) and any other value gives varchar2(byte); char is
        // handled the same way below.
        if (datatype.Equals("varchar2"))
        {
            if (reader.GetString(9).Equals("C"))
            {
                datatype = "varchar2(char)";
            }
            else
            {
                datatype = "varchar2(byte)";
            }
        }

        if (datatype.Equals("char"))
        {
            if (reader.GetString(9).Equals("C"))
            {
                datatype = "char(char)";
            }
            else
            {
                datatype = "char(byte)";
            }
        }

        // Only Y counts as nullable.
        var nullable = reader.GetString(3).Equals("Y");
        var isPrimaryKey = reader.GetString(8).Equals("YES");
        return new SourceFieldModel(name, new Datatype(datatype, maxLength, precision, scale, nullable), isPrimaryKey);
    }
}
