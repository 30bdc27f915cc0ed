/*
 * Reads table, view and column metadata for one SQL Server schema into a SourceSystemModel.
 * LoadSourceSystemDataAsync builds the connection string, sends one batch of two SELECTs through
 * ExecuteQueryAsync, and gets both result sets back in one DataSet. Objects come from the first
 * set, and rows of the second are attached to them by schema and name through
 * ProcessSourceFieldModel. The connection and adapter come from virtual factories that a subclass
 * can override.
 */
using System.Data;
using System.Data.Common;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public class SqlServerService : BaseService<SqlServerModel>
{
    private readonly IConnectionStringBuilder<SqlServerModel> _connectionStringBuilder;

    public SqlServerService(IDiscoveryFileGenerator generator, IRepository<SqlServerModel> repository, IMessenger messenger, IConnectionStringBuilder<SqlServerModel> connectionStringBuilder) : base(generator, repository, messenger)
    {
        _connectionStringBuilder = connectionStringBuilder;
    }

    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(SqlServerModel model)
    {
        var sourceSystemModel = new SourceSystemModel(Guid.NewGuid().ToString(), model.Name, "Microsoft SQL Server", "Microsoft SQL Server");

        var connectionString = _connectionStringBuilder.BuildConnectionString(model);

        // Doubling single quotes keeps the name inside the quoted SQL literals, so a'b is sent as
        // 'a''b'; a null Schema interpolates as nothing.
        var schema = model.Schema?.Replace("'", "''");
        
        // The first statement lists user tables (U) and views (V) with their MS_Description text;
        // the second lists their columns with type details, a primary-key flag and description,
        // ordered by table, then ordinal position.
        var query = $"""
            SELECT s.name AS table_schema, t.name, d.value as description
                        FROM sys.schemas s 
                            INNER JOIN sys.objects t on s.schema_id = t.schema_id
                            LEFT OUTER JOIN sys.extended_properties d on d.major_id = t.object_id AND d.minor_id = 0 AND d.name = 'MS_Description' AND d.class = 1
                        WHERE t.type IN ('U', 'V') AND s.name = '{schema}'
                        ORDER BY s.name, t.name;

                    SELECT c.name, c.IS_NULLABLE, cc.DATA_TYPE, cc.CHARACTER_MAXIMUM_LENGTH, cc.NUMERIC_PRECISION, cc.NUMERIC_SCALE, 
                        CAST(CASE WHEN k.COLUMN_NAME = cc.COLUMN_NAME THEN 1 ELSE 0 END as bit) IS_PRIMARY_KEY, 
                        s.name AS TableSchema, t.name AS TableName, d.value as Description
                    FROM 
                        sys.schemas s INNER JOIN sys.objects t ON s.schema_id = t.schema_id
                        INNER JOIN sys.columns c ON t.object_id = c.object_id
                        INNER JOIN INFORMATION_SCHEMA.COLUMNS cc ON s.name = cc.TABLE_SCHEMA AND t.name = cc.TABLE_NAME AND c.name = cc.COLUMN_NAME
                        LEFT OUTER JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS pk ON cc.TABLE_SCHEMA = pk.TABLE_SCHEMA and cc.TABLE_CATALOG = pk.TABLE_CATALOG and cc.TABLE_NAME = pk.TABLE_NAME and pk.CONSTRAINT_TYPE = 'PRIMARY KEY'
                        LEFT OUTER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS k ON t.name = k.TABLE_NAME AND pk.CONSTRAINT_CATALOG = k.CONSTRAINT_CATALOG AND pk.CONSTRAINT_SCHEMA = k.CONSTRAINT_SCHEMA AND pk.CONSTRAINT_NAME = k.CONSTRAINT_NAME AND k.COLUMN_NAME = cc.COLUMN_NAME  
                        LEFT OUTER JOIN sys.extended_properties d ON d.major_id = t.object_id AND d.minor_id = c.column_id AND d.name = 'MS_Description' AND d.class = 1
                    WHERE t.type IN ('U', 'V') AND s.name = '{schema}'
                    ORDER BY s.name, t.name, cc.ORDINAL_POSITION
            """;

        // Fill stores the result sets in order, so Tables[0] holds objects and Tables[1] holds
        // columns.
        var dataSet = await ExecuteQueryAsync(connectionString, query);

        // Only the description can be NULL here, arriving as DBNull and mapped to null.
        sourceSystemModel.SourceObjectModels.AddRange(dataSet.Tables[0].AsEnumerable().Select(r =>
            new SourceObjectModel((string)r["name"], (string)r["table_schema"])
            {
                Description = r["description"] == DBNull.Value ? null : (string)r["description"]
            }));

        foreach (var sourceObjectModel in sourceSystemModel.SourceObjectModels)
        {
            // Filtering keeps the second query's ordering, so fields stay in ordinal position; an
            // object with no matching rows keeps an empty field list.
            var rows = from r in dataSet.Tables[1].AsEnumerable()
                    where (string)r["TableSchema"] == sourceObjectModel.Schema && (string?)r["TableName"] == sourceObjectModel.Name
                    select r;

            sourceObjectModel.SourceFieldModels.AddRange(rows.Select(r =>
            {
                return ProcessSourceFieldModel(r);
            }));
        }

        return sourceSystemModel;
    }
    /// <summary>
    /// Fill leaves an already open connection open, so the await using closes it when the method
    /// returns.
    /// </summary>
    protected virtual async Task<DataSet> ExecuteQueryAsync(string connectionString, string query)
    {
        var dataSet = new DataSet();
        await using var connection = CreateConnection(connectionString);
        
        await connection.OpenAsync();
        var adapter = CreateDataAdapter(query, connection);
        adapter.Fill(dataSet);
        return dataSet;
    }

    protected virtual DbConnection CreateConnection(string connectionString)
        => new Microsoft.Data.SqlClient.SqlConnection(connectionString);

    /// <summary>
    /// Any connection that is not a SqlConnection makes this cast throw InvalidCastException.
    /// </summary>
    protected virtual DbDataAdapter CreateDataAdapter(string query, DbConnection connection)
        => new Microsoft.Data.SqlClient.SqlDataAdapter(query, (Microsoft.Data.SqlClient.SqlConnection)connection);

    private static SourceFieldModel ProcessSourceFieldModel(DataRow row)
    {
        // The length is NULL for types without one and -1 for the max types: nvarchar(max) gives
        // "max", varchar(50) gives "50", int gives an empty string.
        var length = row["CHARACTER_MAXIMUM_LENGTH"] == DBNull.Value ? string.Empty : row["CHARACTER_MAXIMUM_LENGTH"].ToString();
        var lengthMapped = length.Equals("-1") ? "max" : length;

        // IS_NULLABLE is a bit column and IS_PRIMARY_KEY is cast to bit in the query, so both
        // unbox as bool.
        return new SourceFieldModel(row["Name"].ToString(),
            new Datatype(((string)row["DATA_TYPE"]).ToLower(),
                lengthMapped,
                row["NUMERIC_PRECISION"] == DBNull.Value ? string.Empty : row["NUMERIC_PRECISION"].ToString(),
                row["NUMERIC_SCALE"] == DBNull.Value ? string.Empty : row["NUMERIC_SCALE"].ToString(),
                (bool)row["IS_NULLABLE"]),
            (bool)row["IS_PRIMARY_KEY"])
        {
            Description = row["Description"] == DBNull.Value ? null : row["Description"].ToString(),
        };
    }
}
