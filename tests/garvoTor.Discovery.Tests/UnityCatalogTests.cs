/*
 * Runs Unity Catalog discovery end to end through the command line against a Python stub server.
 * The stub serves one catalog from a JSON file and accepts token pat-1. One test checks the YAML
 * written for a table. Another checks that an unknown schema and a wrong token each report an
 * error and write no file. The last calls ParseDecimalType directly.
 */
using garvoTor.Discovery.Core.DiscoveryServices;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Job C7 for Unity Catalog, against stubs/unity_catalog_stub.py.
/// </summary>
public class UnityCatalogTests
{
    /// <summary>
    /// Columns appear here in the order amount, order_id, customer, but their positions are 2, 0,
    /// 1; the first test expects the YAML in position order.
    /// </summary>
    private const string Data = """
        {"catalogs": [{"name": "main", "schemas": [{"name": "sales", "tables": [
          {"name": "orders", "comment": "All orders", "columns": [
            {"name": "amount", "type_text": "decimal(10,2)", "nullable": true, "comment": "Order total", "position": 2},
            {"name": "order_id", "type_text": "bigint", "nullable": false, "primary_key": true, "position": 0},
            {"name": "customer", "type_text": "string", "nullable": true, "position": 1}]}]}]}]}
        """;

    /// <summary>
    /// Each test gets its own data file and its own stub on a free port; the stub is disposed
    /// before the runner because it is declared after it.
    /// </summary>
    private static StubProcess StartStub(CliRunner cli)
    {
        var data = Path.Combine(cli.NewFolder("uc"), "uc.json");
        File.WriteAllText(data, Data);
        return StubProcess.Python("unity_catalog_stub.py", port => ["--port", port.ToString(), "--data", data, "--token", "pat-1"]);
    }

    [Fact]
    public void DiscoverWritesTablesInColumnOrderWithDecimalsCommentsAndKeys()
    {
        using var cli = new CliRunner();
        using var stub = StartStub(cli);
        // The configuration points WorkspaceUrl at the stub; exit code 0 means it was created.
        Assert.Equal(0, cli.Run("create", "Unity Catalog", "-n", "uc", "-p", $"WorkspaceUrl={stub.Url}", "CatalogName=main", "SchemaName=sales").ExitCode);

        var (_, output) = cli.Run("discover", "uc", "-sp", "PersonalAccessToken=pat-1");

        Assert.Contains("Found and selected 1 Source Object", output);
        var yaml = cli.SingleDiscovery();
        Assert.Contains("type: Databricks Unity", yaml);
        Assert.Contains("- name: orders\n  description: All orders", yaml);
        // Expected mapping: bigint becomes long, primary_key becomes isBusinessKey true, nullable
        // false stays isNullable false, and decimal(10,2) gives precision 10 and scale 2.
        var orderId = yaml.IndexOf("- name: order_id\n    isBusinessKey: true\n    sourceDataType:\n      name: long\n      isNullable: false");
        var customer = yaml.IndexOf("- name: customer\n    isBusinessKey: false");
        var amount = yaml.IndexOf("- name: amount\n    description: Order total\n    isBusinessKey: false\n    sourceDataType:\n      name: decimal\n      precision: 10\n      scale: 2");
        // IndexOf gives -1 for a missing block, so requiring each index to exceed the one before
        // checks both presence and order; the YAML is shown on failure.
        Assert.True(orderId > 0 && customer > orderId && amount > customer, yaml);
    }

    [Fact]
    public void UnknownSchemaAndWrongTokenEndInAnErrorAndNoFile()
    {
        using var cli = new CliRunner();
        using var stub = StartStub(cli);
        cli.Run("create", "Unity Catalog", "-n", "uc", "-p", $"WorkspaceUrl={stub.Url}", "CatalogName=main", "SchemaName=marketing");

        var (_, unknownSchema) = cli.Run("discover", "uc", "-sp", "PersonalAccessToken=pat-1");
        // Going back to the existing schema makes the second run fail only on the token.
        cli.Run("edit", "uc", "-p", "SchemaName=sales");
        var (_, wrongToken) = cli.Run("discover", "uc", "-sp", "PersonalAccessToken=wrong");

        Assert.Contains("Schema not exists!", unknownSchema);
        Assert.Contains("401 (Unauthorized)", wrongToken);
        Assert.Contains("Error processing discovery configuration uc", wrongToken);
        // Neither failing run leaves a file in the discoveries folder.
        Assert.Empty(Directory.GetFiles(cli.Discoveries));
    }

    [Fact]
    public void ParseDecimalTypeReadsPrecisionAndScale()
    {
        Assert.Equal((38, 6), UnityCatalogService.ParseDecimalType("decimal(38,6)"));
        // A space after the comma is rejected with ArgumentException, while the compact form
        // returns (precision, scale).
        Assert.Throws<ArgumentException>(() => UnityCatalogService.ParseDecimalType("decimal(10, 2)"));
    }
}
