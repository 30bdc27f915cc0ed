/*
 * Reads the tables and columns of a PostgreSQL database, or of one schema, into a source system
 * model. LoadSourceSystemDataAsync builds a two-statement catalog query, and ExecuteQueryAsync
 * runs it through CreateConnection and CreateDataAdapter into a DataSet. The first result table
 * gives the objects and the second gives their columns, matched by schema and table name, and
 * ProcessSourceFieldModel maps one column row to a field. CreateDataAdapter casts the connection
 * to NpgsqlConnection, so an override of CreateConnection must still return one unless
 * CreateDataAdapter is overridden too.
 */
using System.Data;
using System.Data.Common;
using Npgsql;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public class PostgreSqlService : BaseService<PostgreSqlModel>
{
    private readonly IConnectionStringBuilder<PostgreSqlModel> _connectionStringBuilder;

    public PostgreSqlService(IDiscoveryFileGenerator generator, IRepository<PostgreSqlModel> repository,
        IMessenger messenger, IConnectionStringBuilder<PostgreSqlModel> connectionStringBuilder) : base(generator,
        repository, messenger)
    {
        _connectionStringBuilder = connectionStringBuilder;
    }

    /// <summary>
    ///     Loads the data of an PostgreSQL data source and returns it as a <see cref="SourceSystemModel" />
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(PostgreSqlModel model)
    {
        var sourceSystemModel = new SourceSystemModel(
            Guid.NewGuid().ToString(), model.Name, "PostgreSQL", "PostgreSQL");
        var connectionString = _connectionStringBuilder.BuildConnectionString(model);
        // Without a schema, every schema except information_schema and pg_catalog is read. With
        // one, quotes are doubled before it goes into the literal, so O'X becomes 'O''X'.
        var schemaFilter = string.IsNullOrEmpty(model.Schema)
            ? "ns.nspname NOT IN ('information_schema', 'pg_catalog')"
            : "ns.nspname = '" + model.Schema.Replace("'", "''") + "'";
        // Two statements give two result tables. The first lists ordinary and partitioned tables
        // (relkind r and p) with their own comment (objsubid 0). The second lists their columns,
        // whose comment is matched by objsubid equal to the ordinal position. Both flags are cast
        // to bit so they come back as booleans for the (bool) casts in ProcessSourceFieldModel.
        var query = $"SELECT ns.nspname as table_schema, c.relname as name, d.description AS description" +
                    $@"
    FROM pg_catalog.pg_class c
        INNER JOIN pg_catalog.pg_namespace ns ON c.relnamespace = ns.oid
        LEFT JOIN pg_catalog.pg_description d ON c.oid = d.objoid AND d.objsubid = 0
    WHERE {schemaFilter} AND c.relkind = ANY (ARRAY['r'::""char"", 'p'::""char""]);     --""BASE TABLE""

    WITH tables as
    (
        SELECT c.oid, ns.nspname AS table_schema, c.relname AS table_name
        FROM pg_catalog.pg_class c
            INNER JOIN pg_catalog.pg_namespace ns ON c.relnamespace = ns.oid
         WHERE {schemaFilter} AND c.relkind = ANY (ARRAY['r'::""char"", 'p'::""char""])
    )
    SELECT t.table_schema, t.table_name, c.column_name, CAST(CASE WHEN c.is_nullable = 'YES' THEN 1 ELSE 0 END as bit) AS is_nullable, c.udt_name, c.character_maximum_length, c.numeric_precision, c.numeric_scale, d.description,
	    CAST(CASE WHEN(SELECT COUNT(*)
                  FROM information_schema.table_constraints tc 
                    INNER JOIN information_schema.key_column_usage kcu ON tc.constraint_name = kcu.constraint_name AND tc.constraint_schema = kcu.constraint_schema
                  WHERE tc.constraint_type = 'PRIMARY KEY' AND tc.table_schema = t.table_schema AND tc.table_name = t.table_name AND kcu.column_name = c.column_name) > 0 THEN  1 ELSE 0 END as bit) AS is_primary_key
    FROM tables t
        LEFT OUTER JOIN information_schema.columns c ON t.table_schema = c.table_schema AND t.table_name = c.table_name
        LEFT OUTER JOIN pg_catalog.pg_description d ON d.objoid = t.oid AND d.objsubid = c.ordinal_position AND d.objsubid > 0
    ORDER BY t.table_schema, t.table_name, c.ordinal_position; ";

        // A table without columns still yields one row from the left join, with a null column
        // name; that row makes no field.
        var dataSet = await ExecuteQueryAsync(connectionString, query);

        // The query is deferred and runs once inside AddRange, giving one object per row of the
        // first table.
        var objects = from r in dataSet.Tables[0].AsEnumerable()
            select new SourceObjectModel((string)r["name"], (string)r["table_schema"])
            {
                Description = r["description"] == DBNull.Value ? null : (string)r["description"]
            };
        sourceSystemModel.SourceObjectModels.AddRange(objects);

        foreach (var sourceObjectModel in sourceSystemModel.SourceObjectModels)
        {
            // Each object scans every column row and keeps those of its own schema and table. For
            // example, object sales.orders picks the rows with table_schema sales and table_name
            // orders, already in ordinal order.
            var fields = from r in dataSet.Tables[1].AsEnumerable()
                where (string)r["table_schema"] == sourceObjectModel.Schema && (string)r["table_name"] == sourceObjectModel.Name && r["column_name"] != DBNull.Value
                select r;
            sourceObjectModel.SourceFieldModels.AddRange(fields.Select(r => ProcessSourceFieldModel(r)));
        }

        return sourceSystemModel;
    }

    /// <summary>
    ///     Executes a query against a connection string and returns the result as a <see cref="DataSet" />
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="query"></param>
    /// <returns></returns>
    protected virtual async Task<DataSet> ExecuteQueryAsync(string connectionString, string query)
    {
        await using var connection = CreateConnection(connectionString);

        // The connection is opened here and stays open through Fill; it is disposed when the
        // method returns, after the DataSet is filled.
        await connection.OpenAsync();

        var adapter = CreateDataAdapter(query, connection);

        var dataSet = new DataSet();
        // Fill creates one DataTable per result set, which gives the Tables[0] and Tables[1] the
        // caller reads.
        adapter.Fill(dataSet);
        return dataSet;
    }

    /// <summary>
    ///     Create a connection to the database
    /// </summary>
    /// <param name="connectionString"></param>
    protected virtual DbConnection CreateConnection(string connectionString)
    {
        return new NpgsqlConnection(connectionString);
    }

    /// <summary>
    ///     Create an Npgsql data adapter to the database
    /// </summary>
    /// <param name="query"></param>
    /// <param name="connection"></param>
    protected virtual DbDataAdapter CreateDataAdapter(string query, DbConnection connection)
    {
        return new NpgsqlDataAdapter(query, (NpgsqlConnection)connection);
    }

    /// <summary>
    ///     Processes the values of the data row and returns a <see cref="SourceFieldModel" />
    /// </summary>
    /// <param name="row"></param>
    internal static SourceFieldModel ProcessSourceFieldModel(DataRow row)
    {
        // Null length, precision or scale become empty strings, and the type name is lowercased. A
        // varchar(50) column gives varchar, 50, empty, empty, while numeric(10,2) gives numeric,
        // empty, 10, 2.
        return new SourceFieldModel(row["column_name"].ToString(), new Datatype(((string)row["udt_name"]).ToLower(),
            row["character_maximum_length"] == DBNull.Value ? string.Empty : row["character_maximum_length"].ToString(),
            row["numeric_precision"] == DBNull.Value ? string.Empty : row["numeric_precision"].ToString(),
            row["numeric_scale"] == DBNull.Value ? string.Empty : row["numeric_scale"].ToString(),
            (bool)row["is_nullable"]), (bool)row["is_primary_key"])
        {
            // A column without a comment leaves Description null.
            Description = row["description"] == DBNull.Value ? null : row["description"].ToString()
        };
    }
}
