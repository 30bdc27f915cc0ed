/*
 * Runs the command-line tool end to end against live MariaDB and PostgreSQL servers and checks the
 * YAML each discovery writes. Discover first creates a configuration, then discovers it by the
 * name at index 2 of the create arguments. It returns the single discovery file with line endings
 * set to "\n", so the expected snippets built by Term match on any platform. MySql and PostgreSql
 * give create arguments without a password, so discovery must get it through -sp. Each test opens
 * and disposes its own CliRunner.
 */
namespace garvoTor.Discovery.Tests;

/// <summary>
/// Discovery of the "shop" databases that tests/setup-databases.sh creates on MariaDB (3306) and
/// PostgreSQL (5432), user garvotor/garvotor.
/// </summary>
public class DatabaseDiscoveryTests
{
    /// <summary>
    /// Create arguments for a configuration named shop of type MySQL. The password is not among the
    /// properties, so every discover run has to pass it with -sp.
    /// </summary>
    private static readonly string[] MySql = ["MySQL", "-n", "shop", "-p", "Server=127.0.0.1:3306", "User=garvotor", "Database=shop", "AuthenticationType=MySQL Authentication"];

    /// <summary>
    /// Create arguments for a PostgreSQL configuration with the given name. Extra properties such
    /// as Schema=public are appended after the fixed ones; passing none gives no Schema property at
    /// all.
    /// </summary>
    private static string[] PostgreSql(string name, params string[] more) =>
        ["PostgreSQL", "-n", name, "-p", "Server=127.0.0.1", "User=garvotor", "Database=shop", "AuthenticationType=Password Authentication", .. more];

    /// <summary>The YAML lines of one term (column), as the generator writes them.</summary>
    private static string Term(string name, bool key, string type, string sizes, bool nullable, string? description = null) =>
        $"  - name: {name}\n" + (description == null ? "" : $"    description: {description}\n") +
        $"    isBusinessKey: {(key ? "true" : "false")}\n    sourceDataType:\n      name: {type}\n" +
        string.Concat(sizes.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => $"      {s.Replace("=", ": ")}\n")) +
        $"      isNullable: {(nullable ? "true" : "false")}\n      attributes: []\n    attributes: []\n";

    /// <summary>
    /// Both argument builders put the value after -n at index 2, so the discover step names exactly
    /// the configuration just created.
    /// </summary>
    private static string Discover(CliRunner cli, string[] create, params string[] discover)
    {
        var (code, output) = cli.Run(["create", .. create]);
        // The tool's output is the assertion message, so a failed step shows what the tool
        // printed.
        Assert.True(code == 0, output);
        (code, output) = cli.Run(["discover", create[2], .. discover]);
        Assert.True(code == 0, output);
        // The expected text uses "\n", so output written with other line endings is normalized
        // before matching.
        return cli.SingleDiscovery().ReplaceLineEndings("\n");
    }

    [Fact]
    public void MySqlDiscoveryMatchesTheTables()
    {
        using var cli = new CliRunner();
        var yaml = Discover(cli, MySql, "-sp", "Password=garvotor");

        // The create type is MySQL, yet the YAML is expected to name MariaDB as the source system
        // type.
        Assert.Contains("sourceSystem:\n  type: MariaDB\n", yaml);
        // customer_names must not appear anywhere, so that object is expected to be left out of
        // discovery.
        Assert.DoesNotContain("customer_names", yaml);
        Assert.Contains("- name: customers\n", yaml);
        // Term rebuilds the whole block for a column, so each check also pins the indentation, the
        // key flag, the nullability and the order of the size lines.
        Assert.Contains(Term("id", true, "int", "precision=10 scale=0", false), yaml);
        Assert.Contains(Term("name", false, "varchar", "length=100", false), yaml);
        Assert.Contains(Term("email", false, "varchar", "length=255", true), yaml);
        // A longtext column is expected with length -1 instead of a character count.
        Assert.Contains(Term("notes", false, "longtext", "length=-1", true), yaml);
        // order_id and line_no are both expected as keys, so every column of a key over two
        // columns is marked.
        Assert.Contains(Term("order_id", true, "int", "precision=10 scale=0", false), yaml);
        Assert.Contains(Term("line_no", true, "smallint", "precision=5 scale=0", false), yaml);
        Assert.Contains(Term("price", false, "decimal", "precision=10 scale=2", false), yaml);
        Assert.Contains(Term("discount", false, "decimal", "precision=5 scale=3", true), yaml);
    }

    [Fact]
    public void PostgreSqlDiscoveryWithSchemaReadsThatSchema()
    {
        using var cli = new CliRunner();
        var yaml = Discover(cli, PostgreSql("shop", "Schema=public"), "-sp", "Password=garvotor");

        // The table description is expected on the line right after the table name. Column
        // descriptions come through Term's last argument, as for name below.
        Assert.Contains("- name: customers\n  description: People who buy\n", yaml);
        Assert.Contains(Term("id", true, "int4", "precision=32 scale=0", false), yaml);
        Assert.Contains(Term("name", false, "varchar", "length=100", false, "Full name"), yaml);
        Assert.Contains(Term("email", false, "varchar", "length=255", true), yaml);
        Assert.Contains(Term("line_no", true, "int2", "precision=16 scale=0", false), yaml);
        Assert.Contains(Term("price", false, "numeric", "precision=10 scale=2", false), yaml);
        Assert.Contains(Term("discount", false, "numeric", "precision=5 scale=3", true), yaml);
        // With Schema=public nothing from another schema may leak in. The "sales team" description
        // belongs to a customers table that the next test reads from a different schema.
        Assert.DoesNotContain("customer_names", yaml);
        Assert.DoesNotContain("sales team", yaml);
    }

    [Fact]
    public void PostgreSqlDiscoveryWithoutSchemaReadsEverySchema()
    {
        using var cli = new CliRunner();
        // No Schema property is passed, and the expected YAML holds tables from more than one
        // schema.
        var yaml = Discover(cli, PostgreSql("all"), "-sp", "Password=garvotor");

        // The two tables named "customers" keep their own columns.
        Assert.Contains("- name: customers\n  description: Customers of the sales team\n  attributes: []\n  terms:\n" +
            Term("code", true, "bpchar", "length=8", false) +
            Term("region", false, "varchar", "length=40", true), yaml);
        // This block ends with id right after "terms:", so id must be the first column of this
        // customers table.
        Assert.Contains("- name: customers\n  description: People who buy\n  attributes: []\n  terms:\n" +
            Term("id", true, "int4", "precision=32 scale=0", false), yaml);
        Assert.Contains("- name: order_lines\n", yaml);
        // No text starting with pg_ may appear, so system catalog objects are expected to be
        // skipped when every schema is read.
        Assert.DoesNotContain("pg_", yaml);
    }

    [Fact]
    public void WrongOrMissingPasswordEndsInTheErrorAndTheSensitivePropertiesHelp()
    {
        using var cli = new CliRunner();
        // One configuration is created and then discovered twice: first with a wrong password,
        // then with none.
        Assert.Equal(0, cli.Run(["create", .. MySql]).ExitCode);

        var (code, output) = cli.Run("discover", "shop", "-sp", "Password=wrong");
        // A failed connection still ends with exit code 0; the failure shows only in the output.
        Assert.Equal(0, code);
        Assert.Contains("Access denied for user 'garvotor'", output);
        // Assert.Contains on the array of lines needs whole-line equality, so the indentation of
        // each help line is checked too.
        var lines = output.ReplaceLineEndings("\n").Split('\n');
        Assert.Contains("The following sensitive properties are required but not stored in the configuration. They need to be provided by the user in the discover command:", lines);
        Assert.Contains("  - Password", lines);
        Assert.Contains("You can provide them using the --sensitive-properties (-sp) option:", lines);
        Assert.Contains("  Example:", lines);
        Assert.Contains("  --sensitive-properties Password=value", lines);
        Assert.DoesNotContain("Unhandled exception", output);

        (code, output) = cli.Run("discover", "shop");
        Assert.Equal(0, code);
        Assert.Contains("Missing 1 required and sensitive information properties for discovery configuration shop", output);
        Assert.Contains("(using password: NO)", output);
        Assert.Contains("Example: --sensitive-properties Password=value", output);
        // Neither run may leave a discovery file. The discoveries folder may also not exist at
        // all, which passes as well.
        Assert.False(Directory.Exists(cli.Discoveries) && Directory.GetFiles(cli.Discoveries).Length > 0);
    }

    [Fact]
    public void CreateAndDiscoverWithDeleteKeepsOnlyTheFile()
    {
        using var cli = new CliRunner();
        // create-and-discover takes the create arguments plus -sp and -d in one call. The output
        // below shows that -d deletes the configuration after discovery.
        var (code, output) = cli.Run(["create-and-discover", .. PostgreSql("once", "Schema=sales"), "-sp", "Password=garvotor", "-d"]);

        Assert.True(code == 0, output);
        Assert.Contains("Successfully deleted discovery configuration once", output);
        var yaml = cli.SingleDiscovery().ReplaceLineEndings("\n");
        Assert.Contains(Term("code", true, "bpchar", "length=8", false), yaml);
        // sales.order_lines has the same key name as public.order_lines, whose key also covers line_no.
        Assert.Contains(Term("order_id", true, "int4", "precision=32 scale=0", false) + Term("line_no", false, "int2", "precision=16 scale=0", true), yaml);
        Assert.Contains("do not contain any attributes:archive.", output);
        // After -d, no stored JSON file under the data storage may have PostgreSql in its path,
        // while the YAML discovery above remains.
        Assert.DoesNotContain(Directory.GetFiles(cli.DataStorage, "*.json", SearchOption.AllDirectories), f => f.Contains("PostgreSql"));
    }
}
