/*
 * Runs the command-line tool end to end on local CSV, Parquet, Delta and JSON-schema sources that
 * TestData writes under the runner's home, and checks the YAML discovery. Discover creates a
 * configuration from a type, a name and properties, then discovers it with -o into
 * <home>/<name>.yaml and returns that file's text. It fails with the tool's output if either step
 * fails or no file is written. Folders in key=value form are expected to add string columns with a
 * PartitionOrder attribute, counted from 1 by folder depth. One test calls ParquetNetHandler
 * directly on a stream instead of going through the tool.
 */
using garvoTor.Discovery.Core.Handlers.DataFormatHandler;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Job C7 for the local sources: CSV, Parquet/Delta and JSON schemas on disk, to a YAML file.
/// </summary>
public class LocalDiscoveryTests
{
    private static string Discover(CliRunner cli, string type, string name, params string[] properties)
    {
        // All properties follow a single -p.
        var (createCode, createOutput) = cli.Run(["create", type, "-n", name, "-p", .. properties]);
        Assert.True(createCode == 0, createOutput);
        var output = Path.Combine(cli.Home, name + ".yaml");
        // -o names the output file, so the text is read from that path and not from the
        // discoveries folder.
        var (code, text) = cli.Run("discover", name, "-o", output);
        Assert.True(code == 0 && File.Exists(output), text);
        return File.ReadAllText(output);
    }

    [Fact]
    public void CsvSingleFileGivesHeaderColumnsAsStrings()
    {
        using var cli = new CliRunner();
        // A tab-separated file whose second header is quoted and holds a tab. A split that ignored
        // the quote would give four columns instead of three.
        var file = TestData.Write(Path.Combine(cli.Home, "data", "sales.csv"), "id\t\"full\tname\"\tamount\n1\ta\t2\n");

        // The verbatim strings pass the delimiters as literal backslash escapes (\t, \n), and
        // FieldQuote is a double quote.
        var yaml = Discover(cli, "CSV Local", "sales", "FilePathType=Single CSV File", $"FilePath={file}", @"ColumnDelimiter=\t", @"RowDelimiter=\n", "FieldQuote=\"");

        Assert.Contains("- name: sales", yaml);
        Assert.Contains("  - name: id", yaml);
        // The YAML may write this name quoted with an escaped tab. That form is turned back into a
        // raw tab before the check, so either form passes.
        Assert.Contains("  - name: full\tname", yaml.Replace("\"full\\tname\"", "full\tname"));
        Assert.Contains("  - name: amount", yaml);
        // CSV carries no types, so every column is expected with the data type string.
        Assert.Contains("name: string", yaml);
    }

    [Fact]
    public void CsvDirectoryTreeGivesOneObjectPerFile()
    {
        using var cli = new CliRunner();
        var folder = cli.NewFolder("tree");
        TestData.Write(Path.Combine(folder, "a.csv"), "x,y\n");
        TestData.Write(Path.Combine(folder, "sub", "b.csv"), "z\n");
        // The .txt file must be skipped, while .csv files in subfolders are still found.
        TestData.Write(Path.Combine(folder, "sub", "notes.txt"), "ignored\n");

        var yaml = Discover(cli, "CSV Local", "tree", "FilePathType=Directory", $"FilePath={folder}", "ColumnDelimiter=,", @"RowDelimiter=\n");

        // Objects are named after the file name without its extension, whatever subfolder holds
        // the file.
        Assert.Contains("- name: a", yaml);
        Assert.Contains("- name: b", yaml);
        Assert.DoesNotContain("notes", yaml);
    }

    [Fact]
    public void CsvPartitionedEntitiesAddPartitionColumnsInFolderOrder()
    {
        using var cli = new CliRunner();
        var folder = cli.NewFolder("entities");
        // orders sits under two partition levels and customers under none, so only orders should
        // gain partition columns.
        TestData.Write(Path.Combine(folder, "orders", "year=2024", "month=05", "x.csv"), "oid,total\n");
        TestData.Write(Path.Combine(folder, "customers", "c.csv"), "cid\n");

        var yaml = Discover(cli, "CSV Local", "parts", "FilePathType=Directory With Partitioned Entities", $"FilePath={folder}", "ColumnDelimiter=,", @"RowDelimiter=\n");

        Assert.Contains("- name: orders", yaml);
        Assert.Contains("- name: customers", yaml);
        // year is expected as a non-nullable string that carries PartitionOrder 1 in its own
        // attributes, after the empty data-type attributes.
        Assert.Matches(@"- name: year\s+isBusinessKey: false\s+sourceDataType:\s+name: string\s+isNullable: false\s+attributes: \[\]\s+attributes:\s+- key: PartitionOrder\s+value: 1", yaml);
        // The lazy match stops at the first PartitionOrder after month, which must be 2, the depth
        // of the month folder.
        Assert.Matches(@"- name: month(.|\n)*?key: PartitionOrder\s+value: 2", yaml);
    }

    [Fact]
    public async Task ParquetSingleFileGivesTypesNullabilityPrecisionAndComments()
    {
        using var cli = new CliRunner();
        // TestData.Parquet writes a sample file at the given path and returns that path.
        var file = await TestData.Parquet(Path.Combine(cli.Home, "sales.parquet"));

        var yaml = Discover(cli, "Parquet Local", "single", "FilePathType=Single File (Parquet only)", $"FilePath={file}");

        // Unlike CSV, Parquet keeps types, nullability, decimal precision and scale, and column
        // descriptions.
        Assert.Contains("type: Parquet", yaml);
        Assert.Matches(@"- name: id\s+isBusinessKey: false\s+sourceDataType:\s+name: int32\s+isNullable: false", yaml);
        Assert.Matches(@"- name: name\s+description: Customer name\s+isBusinessKey: false\s+sourceDataType:\s+name: string\s+isNullable: true", yaml);
        Assert.Matches(@"- name: amount\s+isBusinessKey: false\s+sourceDataType:\s+name: decimal\s+precision: 10\s+scale: 2", yaml);
        Assert.Matches(@"- name: created\s+isBusinessKey: false\s+sourceDataType:\s+name: timestamp", yaml);
    }

    [Fact]
    public async Task ParquetNetHandlerReportsATimestampColumnAsTimestamp()
    {
        using var cli = new CliRunner();
        await using var stream = File.OpenRead(await TestData.Parquet(Path.Combine(cli.Home, "sales.parquet")));

        // Assert.Single with a predicate fails unless exactly one field is named created, and it
        // returns that field.
        var created = Assert.Single(ParquetNetHandler.ReadParquetStream(stream), field => field.Name == "created");

        Assert.Equal("timestamp", created.SourceDataType.Name);
        // Only the presence of the IsAdjustedToUTC attribute is checked, not its value.
        Assert.Contains(created.SourceDataType.Attributes, attribute => attribute.Key == "IsAdjustedToUTC");
    }

    [Fact]
    public async Task ParquetHivePartitionedEntityAddsPartitionColumns()
    {
        using var cli = new CliRunner();
        var entity = Path.Combine(cli.Home, "events");
        // The file lies two partition folders below the entity folder: region, then day.
        await TestData.Parquet(Path.Combine(entity, "region=eu", "day=1", "a.parquet"));

        var yaml = Discover(cli, "Parquet Local", "events", "FilePathType=Folder for a Single Entity (Delta or Parquet)", $"FilePath={entity}");

        Assert.Contains("- name: events", yaml);
        // region must come before day, with PartitionOrder 1 and 2 respectively.
        Assert.Matches(@"- name: region(.|\n)*?PartitionOrder\s+value: 1(.|\n)*- name: day(.|\n)*?PartitionOrder\s+value: 2", yaml);
    }

    [Fact]
    public async Task DeltaDirectoryReadsTheLogAndTheCheckpointOfEachEntity()
    {
        using var cli = new CliRunner();
        var lake = cli.NewFolder("lake");
        // Two Delta tables side by side, one with a checkpoint and one with only the log, so both
        // ways of reading run in one discovery.
        await TestData.Delta(Path.Combine(lake, "plain"), withCheckpoint: false);
        await TestData.Delta(Path.Combine(lake, "checkpointed"), withCheckpoint: true);
        // A later commit of "plain" drops price and adds a struct column.
        TestData.Write(Path.Combine(lake, "plain", "_delta_log", "00000000000000000001.json"), TestData.MetaDataLine(
            """{"type":"struct","fields":[{"name":"id","type":"long","nullable":false,"metadata":{}},{"name":"address","type":{"type":"struct","fields":[{"name":"city","type":"string","nullable":true,"metadata":{}}]},"nullable":true,"metadata":{}},{"name":"year","type":"string","nullable":true,"metadata":{}}]}""") + "\n");

        var yaml = Discover(cli, "Parquet Local", "lake", "FilePathType=Directory With Multiple Entities (Delta or Parquet)", $"FilePath={lake}");

        Assert.Contains("type: Delta", yaml);
        // Cuts the YAML from the checkpointed object to the next top-level "- name:", so the
        // checks below see only its terms.
        var checkpointed = yaml[yaml.IndexOf("- name: checkpointed")..];
        // IndexOf gives -1 when no object follows, and the "is var end and > 0" pattern then keeps
        // the whole tail.
        checkpointed = checkpointed[..(checkpointed.IndexOf("\n- name:") is var end and > 0 ? end : checkpointed.Length)];
        // The checkpoint gives the schema and the partition column; the later log adds "note",
        // the earlier one (old_price) is not read, and no column comes twice.
        Assert.Matches(@"- name: id\s+isBusinessKey: false\s+sourceDataType:\s+name: long\s+isNullable: false", checkpointed);
        // price comes from the checkpoint schema as decimal with precision 19 and scale 4.
        Assert.Matches(@"- name: price\s+isBusinessKey: false\s+sourceDataType:\s+name: decimal\s+precision: 19\s+scale: 4", checkpointed);
        Assert.Matches(@"- name: year(.|\n)*?PartitionOrder\s+value: 1", checkpointed);
        Assert.Contains("- name: note", checkpointed);
        Assert.DoesNotContain("old_price", checkpointed);
        // Regex.Matches counts every id term in the slice, and Assert.Single requires exactly one.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(checkpointed, "- name: id\n"));
        // plain must still show year with a PartitionOrder after the later commit.
        Assert.Matches(@"- name: plain(.|\n)*- name: year(.|\n)*?PartitionOrder", yaml);
        var plain = yaml[yaml.IndexOf("- name: plain")..];
        plain = plain[..(plain.IndexOf("\n- name:") is var plainEnd and > 0 ? plainEnd : plain.Length)];
        // Only the type struct is checked for address; its nested city field is not.
        Assert.Matches(@"- name: address\s+isBusinessKey: false\s+sourceDataType:\s+name: struct", plain);
        Assert.DoesNotContain("- name: price", plain);
    }

    [Fact]
    public void JsonSchemaFolderJoinsNestedPropertiesWithTheDelimiter()
    {
        using var cli = new CliRunner();
        var folder = cli.NewFolder("schemas");
        // Each level's required list decides nullability. id and customer.name are required;
        // created and customer.email are not.
        TestData.Write(Path.Combine(folder, "orders.json"), """
            {"type":"object","required":["id","customer"],
             "properties":{"id":{"type":"integer"},"created":{"type":"string","format":"date-time"},"code":{"type":"string","maxLength":12},
              "customer":{"type":"object","required":["name"],"properties":{"name":{"type":"string"},"email":{"type":"string"}}}}}
            """);
        // A top-level array schema with a title; only the object name tags is checked.
        TestData.Write(Path.Combine(folder, "tags.json"), """{"type":"array","title":"tags","items":{"type":"string"}}""");

        // NestedJsonDelimiter=_ joins parent and child property names, giving customer_name and
        // customer_email.
        var yaml = Discover(cli, "JSON Local", "schemas", $"Directory={folder}", "NestedJsonDelimiter=_");

        Assert.Matches(@"- name: id\s+isBusinessKey: false\s+sourceDataType:\s+name: integer\s+isNullable: false", yaml);
        // A format takes the place of the type name, so created is typed date-time. maxLength on
        // code becomes length 12.
        Assert.Matches(@"- name: created\s+isBusinessKey: false\s+sourceDataType:\s+name: date-time\s+isNullable: true", yaml);
        Assert.Matches(@"- name: code\s+isBusinessKey: false\s+sourceDataType:\s+name: string\s+length: 12", yaml);
        Assert.Matches(@"- name: customer_name\s+isBusinessKey: false\s+sourceDataType:\s+name: string\s+isNullable: false", yaml);
        Assert.Matches(@"- name: customer_email\s+isBusinessKey: false\s+sourceDataType:\s+name: string\s+isNullable: true", yaml);
        Assert.Contains("- name: tags", yaml);
    }

    [Fact]
    public void MissingPathGivesAnErrorAndNoFile()
    {
        using var cli = new CliRunner();
        // The create result is not checked; no file is ever written at FilePath.
        cli.Run("create", "CSV Local", "-n", "gone", "-p", "FilePathType=Single CSV File", $"FilePath={cli.Home}/missing.csv", "ColumnDelimiter=,", @"RowDelimiter=\n");

        // The exit code is ignored; only the message and the absence of output files matter.
        var (_, output) = cli.Run("discover", "gone");

        Assert.Contains("File not found", output);
        // Directory.GetFiles throws if the folder does not exist, so this check also expects the
        // discoveries folder to be present.
        Assert.Empty(Directory.GetFiles(cli.Discoveries));
    }
}
