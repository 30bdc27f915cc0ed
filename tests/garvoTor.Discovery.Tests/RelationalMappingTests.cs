/*
 * Tests the SQL Server, Oracle and Snowflake discovery services by subclassing each one and
 * overriding its query seam to return in-memory DataTables, then checks the mapped objects and
 * fields. It also parses each connection-string builder's output with the matching client
 * library's builder and compares the keys. Table builds the rows, typing each column after its
 * first non-null value and storing nulls as DBNull. AssertField compares seven field properties as
 * one tuple, so a mismatch shows them all at once. Every service subclass passes null for the
 * first three base constructor arguments and a real connection-string builder as the fourth.
 */
using System.Data;
using System.Data.Common;
using garvoTor.Discovery.Core.DiscoveryServices;
using garvoTor.Discovery.Core.Services.ConnectionStringBuilders;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using Microsoft.Data.SqlClient;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// SQL Server, Oracle and Snowflake have no server here: their services are fed the rows such a
/// server returns through their own virtual query seams. Also the connection-string builders.
/// </summary>
public class RelationalMappingTests
{
    /// <summary>A table with the given columns; each column's type is that of its first non-null value.</summary>
    private static DataTable Table(string columns, params object?[][] rows)
    {
        var table = new DataTable();
        var names = columns.Split(',');
        for (var i = 0; i < names.Length; i++)
        {
            // For column i, takes the runtime type of the first non-null value in that position;
            // an all-null column falls back to string. For example, CHARACTER_MAXIMUM_LENGTH in
            // the SQL Server test gets int from -1. A row shorter than the header throws here.
            table.Columns.Add(names[i], rows.Select(r => r[i]).FirstOrDefault(v => v != null)?.GetType() ?? typeof(string));
        }
        foreach (var row in rows)
        {
            // Nulls are stored as DBNull.Value, the form a database reader gives for missing
            // cells.
            table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
        }
        return table;
    }

    /// <summary>
    /// Length, precision and scale are compared as strings, and the tests expect an empty string
    /// where a size does not apply.
    /// </summary>
    private static void AssertField(SourceFieldModel field, string name, string type, string length, string precision, string scale, bool nullable, bool key)
    {
        Assert.Equal((name, type, length, precision, scale, nullable, key),
            (field.Name, field.SourceDataType.Name, field.SourceDataType.Length, field.SourceDataType.Precision, field.SourceDataType.Scale, field.SourceDataType.IsNullable, field.IsPrimaryKey));
    }

    /// <summary>
    /// Returns the given DataSet for any query and keeps the last query text, so the test can check
    /// how the schema filter was written.
    /// </summary>
    private class SqlServerRows(DataSet rows) : SqlServerService(null!, null!, null!, new SqlServerConnectionStringBuilder())
    {
        public string Query = "";
        protected override Task<DataSet> ExecuteQueryAsync(string connectionString, string query)
        {
            Query = query;
            return Task.FromResult(rows);
        }
    }

    [Fact]
    public async Task SqlServerMapsTablesColumnsKeysAndMaxLength()
    {
        var rows = new DataSet();
        // The first table lists objects with schema, name and description. The second lists
        // columns, linked to their object by TableSchema and TableName.
        rows.Tables.Add(Table("table_schema,name,description",
            ["sales", "Customer", "People who buy"], ["sales", "CustomerView", null]));
        // Id in CustomerView repeats a column name from Customer but with IS_PRIMARY_KEY false, so
        // fields must be grouped per table and not per column name.
        rows.Tables.Add(Table("name,IS_NULLABLE,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH,NUMERIC_PRECISION,NUMERIC_SCALE,IS_PRIMARY_KEY,TableSchema,TableName,Description",
            ["Id", false, "INT", null, (byte)10, 0, true, "sales", "Customer", "Number"],
            ["Notes", true, "nvarchar", -1, null, null, false, "sales", "Customer", null],
            ["Price", true, "decimal", null, (byte)10, 2, false, "sales", "Customer", null],
            ["Id", false, "int", null, (byte)10, 0, false, "sales", "CustomerView", null]));
        var service = new SqlServerRows(rows);

        // The schema holds a single quote to check how it is written into the query.
        var system = await service.LoadSourceSystemDataAsync(new SqlServerModel(Guid.NewGuid()) { Name = "s", Schema = "o'sales" });

        // The quote is expected doubled inside a SQL string literal.
        Assert.Contains("s.name = 'o''sales'", service.Query);
        Assert.Equal("Microsoft SQL Server", system.SourceSystemType);
        var (customer, view) = (system.SourceObjectModels[0], system.SourceObjectModels[1]);
        Assert.Equal(("Customer", "sales", "People who buy", 3), (customer.Name, customer.Schema, customer.Description, customer.SourceFieldModels.Count));
        // The uppercase INT row is expected back in lowercase as int.
        AssertField(customer.SourceFieldModels[0], "Id", "int", "", "10", "0", false, true);
        Assert.Equal("Number", customer.SourceFieldModels[0].Description);
        // CHARACTER_MAXIMUM_LENGTH -1 becomes max, and null precision and scale become empty
        // strings.
        AssertField(customer.SourceFieldModels[1], "Notes", "nvarchar", "max", "", "", true, false);
        AssertField(customer.SourceFieldModels[2], "Price", "decimal", "", "10", "2", true, false);
        // A null description stays null rather than becoming empty.
        Assert.Null(view.Description);
        AssertField(Assert.Single(view.SourceFieldModels), "Id", "int", "", "10", "0", false, false);
    }

    /// <summary>
    /// Returns a reader over the one table for any query; the query text is ignored.
    /// </summary>
    private class OracleRows(DataTable rows) : OracleService(null!, null!, null!, new Core.Services.ConnectionStringBuilders.OracleConnectionStringBuilder())
    {
        protected override Task<DbDataReader> ExecuteReaderAsync(string connectionString, string query) =>
            Task.FromResult<DbDataReader>(rows.CreateDataReader());
    }

    [Fact]
    public async Task OracleMapsTypesPrecisionScaleAndKeys()
    {
        // One flat result in which every row carries its owner and table name, so the service has
        // to split the rows into objects.
        const string columns = "owner,table_name,column_name,nullable,data_type,char_length,data_precision,data_scale,is_primary_key,char_used";
        var service = new OracleRows(Table(columns,
            ["HR", "EMPLOYEES", "EMPLOYEE_ID", "N", "NUMBER", 0, null, 0, "YES", null],
            ["HR", "EMPLOYEES", "NAME", "Y", "VARCHAR2", 50, null, null, "NO", "C"],
            ["HR", "EMPLOYEES", "CODE", "N", "CHAR", 3, null, null, "NO", "B"],
            ["HR", "EMPLOYEES", "SALARY", "Y", "NUMBER", 0, 8, 2, "NO", null],
            ["HR", "EMPLOYEES", "HIRED", "Y", "TIMESTAMP(6) WITH TIME ZONE", 0, null, 6, "NO", null],
            ["HR", "EMP", "EMPLOYEE_ID", "N", "NUMBER", 0, null, 0, "YES", null]));

        var system = await service.LoadSourceSystemDataAsync(new OracleModel(Guid.NewGuid()) { Name = "o", Schema = "HR" });

        // Objects are expected in the order their table first appears in the rows.
        Assert.Equal(["EMPLOYEES", "EMP"], system.SourceObjectModels.Select(o => o.Name));
        Assert.All(system.SourceObjectModels, o => Assert.Equal("HR", o.Schema));
        var fields = system.SourceObjectModels[0].SourceFieldModels;
        // NUMBER with a null data_precision is expected as precision 38 and scale 0; SALARY keeps
        // its own 8 and 2.
        AssertField(fields[0], "EMPLOYEE_ID", "number", "", "38", "0", false, true);
        // char_used C and B are expected to append (char) and (byte) to the lowercased type name,
        // with char_length as the length.
        AssertField(fields[1], "NAME", "varchar2(char)", "50", "", "", true, false);
        AssertField(fields[2], "CODE", "char(byte)", "3", "", "", false, false);
        AssertField(fields[3], "SALARY", "number", "", "8", "2", true, false);
        // The (6) is removed from the type name, data_scale 6 is expected as the precision, and
        // scale is left empty.
        AssertField(fields[4], "HIRED", "timestamp with time zone", "", "6", "", true, false);
        AssertField(Assert.Single(system.SourceObjectModels[1].SourceFieldModels), "EMPLOYEE_ID", "number", "", "38", "0", false, true);
    }

    /// <summary>Each reader holds the only pooled session, so the key reader may only be asked for once the table reader is closed.</summary>
    private class SnowflakeRows(DataTable columns, DataTable keys) : SnowflakeService(null!, null!, null!, new SnowflakeConnectionStringBuilder())
    {
        /// <summary>
        /// Kept so the key-reader override can check whether the reader handed out first has been
        /// closed.
        /// </summary>
        private DataTableReader? _tableReader;

        protected override Task<DbDataReader> ExecuteTableReaderAsync(string connectionString, SnowflakeModel model) =>
            Task.FromResult<DbDataReader>(_tableReader = columns.CreateDataReader());

        protected override Task<DbDataReader> ExecutePrimaryKeyReaderAsync(string connectionString, SnowflakeModel model)
        {
            // Fails the test if keys are asked for while the table reader is open. The
            // null-forgiving access also requires the table reader to be asked for first.
            Assert.True(_tableReader!.IsClosed, "the primary-key reader was requested while the table reader still held its session");
            return Task.FromResult<DbDataReader>(keys.CreateDataReader());
        }
    }

    [Fact]
    public async Task SnowflakeMapsTypesAndMarksPrimaryKeysAfterClosingTheTableReader()
    {
        // One flat column list for two tables. SEQ has IS_IDENTITY YES, and ORDERS.ID gets a row
        // in the key table.
        var columns = Table("COLUMN_NAME,IS_NULLABLE,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH,NUMERIC_PRECISION,NUMERIC_PRECISION_RADIX,NUMERIC_SCALE,IS_IDENTITY,DATETIME_PRECISION,TABLE_SCHEMA,TABLE_NAME",
            ["ID", "NO", "NUMBER", null, 38, 10, 0, "NO", null, "PUBLIC", "ORDERS"],
            ["NOTE", "YES", "TEXT", 16777216, null, null, null, "NO", null, "PUBLIC", "ORDERS"],
            ["CREATED", "YES", "TIMESTAMP_NTZ", null, null, null, null, "NO", 9, "PUBLIC", "ORDERS"],
            ["AMOUNT", "NO", "NUMBER", null, 12, 10, 2, "NO", null, "PUBLIC", "ORDERS"],
            ["SEQ", "NO", "NUMBER", null, 38, 10, 0, "YES", null, "PUBLIC", "ITEMS"]);
        // The key row for table GONE matches no column and is expected to add no object.
        var keys = Table("schema_name,table_name,column_name", ["PUBLIC", "ORDERS", "ID"], ["PUBLIC", "GONE", "X"]);

        // The schema is given in lowercase while the rows say PUBLIC. The override ignores the
        // model, so this filters nothing here.
        var system = await new SnowflakeRows(columns, keys).LoadSourceSystemDataAsync(new SnowflakeModel(Guid.NewGuid()) { Name = "f", Schema = "public" });

        Assert.Equal(["ORDERS", "ITEMS"], system.SourceObjectModels.Select(o => o.Name));
        var fields = system.SourceObjectModels[0].SourceFieldModels;
        AssertField(fields[0], "ID", "number", "", "38", "0", false, true);
        // TEXT keeps its CHARACTER_MAXIMUM_LENGTH as the length, and type names are lowercased.
        AssertField(fields[1], "NOTE", "text", "16777216", "", "", true, false);
        // For timestamps, DATETIME_PRECISION fills the precision and scale stays empty.
        AssertField(fields[2], "CREATED", "timestamp_ntz", "", "9", "", true, false);
        AssertField(fields[3], "AMOUNT", "number", "", "12", "2", false, false);
        // SEQ has no key row but is expected as a key, so an identity column counts as a key too.
        AssertField(Assert.Single(system.SourceObjectModels[1].SourceFieldModels), "SEQ", "number", "", "38", "0", false, true);
    }

    [Fact]
    public void MySqlBuilderSplitsHostAndPort()
    {
        // The password holds a semicolon, so the check also covers quoting inside the connection
        // string.
        var model = new MySqlModel(Guid.NewGuid()) { Server = "db:3307", User = "u", Password = "p;w", Database = "shop", AuthenticationType = MySqlModel.MySqlAuthentication };
        // MySqlConnector's own builder parses the output, so the check is on meaning and not on
        // text layout.
        var parsed = new MySqlConnector.MySqlConnectionStringBuilder(new Core.Services.ConnectionStringBuilders.MySqlConnectionStringBuilder().BuildConnectionString(model));
        Assert.Equal(("db", 3307u, "u", "p;w", "shop"), (parsed.Server, parsed.Port, parsed.UserID, parsed.Password, parsed.Database));

        // Without a port in Server, the port is expected to be 3306.
        model.Server = "db";
        parsed = new MySqlConnector.MySqlConnectionStringBuilder(new Core.Services.ConnectionStringBuilders.MySqlConnectionStringBuilder().BuildConnectionString(model));
        Assert.Equal(("db", 3306u), (parsed.Server, parsed.Port));
    }

    [Fact]
    public void PostgreSqlBuilderAddsCredentialsOnlyForPasswordAuthentication()
    {
        // AuthenticationType is not set, yet credentials are expected, so the default is treated
        // like password authentication.
        var model = new PostgreSqlModel(Guid.NewGuid()) { Server = "pg", Database = "shop", User = "u", Password = "p" };
        var parsed = new NpgsqlConnectionStringBuilder(new PostgreSqlConnectionStringBuilder().BuildConnectionString(model));
        Assert.Equal(("pg", "shop", "u", "p"), (parsed.Host, parsed.Database, parsed.Username, parsed.Password));

        // Any other authentication type leaves user and password out, and Npgsql's builder then
        // reports both as null.
        model.AuthenticationType = "Other";
        parsed = new NpgsqlConnectionStringBuilder(new PostgreSqlConnectionStringBuilder().BuildConnectionString(model));
        Assert.Equal(("pg", "shop", null, null), (parsed.Host, parsed.Database, parsed.Username, parsed.Password));
    }

    [Fact]
    public void SqlServerBuilderFollowsEachAuthenticationType()
    {
        // A local helper that builds and parses a connection string for one authentication type,
        // with fixed server, database and credentials.
        SqlConnectionStringBuilder Build(string type) => new(new SqlServerConnectionStringBuilder().BuildConnectionString(
            new SqlServerModel(Guid.NewGuid()) { Server = "sql", Database = "shop", User = "u", Password = "p", AuthenticationType = type }));

        var windows = Build(SqlServerModel.WindowsAuthentication);
        // Windows authentication is expected to use integrated security, leave the user empty and
        // turn Encrypt off.
        Assert.Equal(("sql", "shop", true, "", false), (windows.DataSource, windows.InitialCatalog, windows.IntegratedSecurity, windows.UserID, (bool)windows.Encrypt));
        var sql = Build(SqlServerModel.SqlServerAuthentication);
        Assert.Equal((false, "u", "p", false), (sql.IntegratedSecurity, sql.UserID, sql.Password, (bool)sql.Encrypt));
        var entra = Build(SqlServerModel.ActiveDirectoryInteractiveAuthentication);
        // Active Directory interactive sets Authentication, leaves the user empty and turns
        // Encrypt on without trusting the server certificate.
        Assert.Equal((SqlAuthenticationMethod.ActiveDirectoryInteractive, "", true, false), (entra.Authentication, entra.UserID, (bool)entra.Encrypt, entra.TrustServerCertificate));
    }

    [Fact]
    public void OracleBuilderFollowsPrivilegeAndAuthenticationType()
    {
        var model = new OracleModel(Guid.NewGuid())
        {
            UserId = "scott", Password = "tiger", Server = "ora:1521", Database = "ORCLPDB",
            PrivilegeType = OracleModel.UserPrivilegeType, AuthenticationType = OracleModel.PasswordAuthentication,
        };
        var builder = new Core.Services.ConnectionStringBuilders.OracleConnectionStringBuilder();
        var parsed = new Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder(builder.BuildConnectionString(model));
        // Server and Database are expected to be joined as host:port/service in DataSource, with
        // timeout 15, load balancing and HA events off, and no DBA privilege for a plain user.
        Assert.Equal(("scott", "tiger", "ora:1521/ORCLPDB", 15, false, false, ""),
            (parsed.UserID, parsed.Password, parsed.DataSource, parsed.ConnectionTimeout, parsed.LoadBalancing, parsed.HAEvents, parsed.DBAPrivilege));

        // DBA privilege with SSO is expected to give SYSDBA and to set the process-wide
        // OracleConfiguration to NTS, which other code in the process can also see.
        model.PrivilegeType = OracleModel.DbaPrivilegeType;
        model.AuthenticationType = OracleModel.SSOAuthentication;
        parsed = new Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder(builder.BuildConnectionString(model));
        Assert.Equal("SYSDBA", parsed.DBAPrivilege);
        Assert.Equal("(NTS)", OracleConfiguration.SqlNetAuthenticationServices);
    }

    [Fact]
    public void SnowflakeBuilderFollowsEachAuthenticationType()
    {
        // A plain DbConnectionStringBuilder parses key=value pairs without knowing Snowflake, so
        // keys are looked up by their literal names.
        DbConnectionStringBuilder Build(string type, string role) => new() { ConnectionString = new SnowflakeConnectionStringBuilder().BuildConnectionString(
            new SnowflakeModel(Guid.NewGuid()) { Account = "acme", Database = "db", User = "u", Password = "p", AuthenticationType = type, Role = role, Warehouse = "wh" }) };

        var password = Build(SnowflakeModel.PasswordAuthentication, "reader");
        Assert.Equal(["acme", "u", "p", "db", "reader", "wh"], new[] { "account", "user", "password", "db", "role", "warehouse" }.Select(k => password[k]));
        Assert.False(password.ContainsKey("authenticator"));
        // SSO with a blank role is expected to set authenticator to externalbrowser and to leave
        // user, password and role all out.
        var sso = Build(SnowflakeModel.SSOAuthentication, " ");
        Assert.Equal(["externalbrowser", "db", "wh"], new[] { "authenticator", "db", "warehouse" }.Select(k => sso[k]));
        Assert.False(sso.ContainsKey("user") || sso.ContainsKey("password") || sso.ContainsKey("role"));
    }
}
