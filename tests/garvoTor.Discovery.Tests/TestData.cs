using Parquet;
using Parquet.Schema;

namespace garvoTor.Discovery.Tests;

/// <summary>
/// Writes the files the discovery tests read: CSV trees, Parquet files (with Spark column
/// comments), hive-partitioned entities and Delta tables with a JSON log and a checkpoint.
/// </summary>
public static class TestData
{
    public static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// A Parquet file with columns id (int, required), name (string, with a Spark comment),
    /// amount (decimal(10,2)) and created (timestamp).
    /// </summary>
    public static async Task<string> Parquet(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var id = new DataField<int>("id", false);
        var name = new DataField<string>("name");
        var amount = new DecimalDataField("amount", 10, 2, isNullable: true);
        var created = new DateTimeDataField("created", DateTimeFormat.Timestamp, isNullable: true);
        await using var stream = File.Create(path);
        await using var writer = await ParquetWriter.CreateAsync(new ParquetSchema(id, name, amount, created), stream);
        writer.CustomMetadata = new Dictionary<string, string>
        {
            ["org.apache.spark.sql.parquet.row.metadata"] =
                """{"type":"struct","fields":[{"name":"name","type":"string","nullable":true,"metadata":{"comment":"Customer name"}}]}"""
        };
        using var rowGroup = writer.CreateRowGroup();
        await rowGroup.WriteAsync<int>(id, new[] { 1, 2 });
        await rowGroup.WriteAsync(name, new[] { "a", null });
        await rowGroup.WriteAsync<decimal>(amount, new decimal?[] { 1.5m, null });
        await rowGroup.WriteAsync<DateTime>(created, new DateTime?[] { DateTime.UtcNow, null });
        return path;
    }

    /// <summary>
    /// A Delta table: a data file under year=2024/, and a log whose metaData gives the schema
    /// (id long, price decimal(19,4), year string as partition column). With a checkpoint, the
    /// schema comes from 00000000000000000010.checkpoint.parquet and a later JSON adds a column.
    /// </summary>
    public static async Task<string> Delta(string folder, bool withCheckpoint)
    {
        await Parquet(Path.Combine(folder, "year=2024", "part-0.parquet"));
        const string schema = """{"type":"struct","fields":[{"name":"id","type":"long","nullable":false,"metadata":{}},{"name":"price","type":"decimal(19,4)","nullable":true,"metadata":{}},{"name":"year","type":"string","nullable":true,"metadata":{}}]}""";
        var log = Path.Combine(folder, "_delta_log");
        if (!withCheckpoint)
        {
            Write(Path.Combine(log, "00000000000000000000.json"),
                "{\"protocol\":{\"minReaderVersion\":1}}\n" + MetaDataLine(schema) + "\n");
            return folder;
        }

        var metaData = new StructField("metaData",
            new DataField<string>("schemaString"),
            new ListField("partitionColumns", new DataField<string>("element")));
        var add = new StructField("add", new DataField<string>("path"));
        await using (var stream = File.Create(Path.Combine(Directory.CreateDirectory(log).FullName, "00000000000000000010.checkpoint.parquet")))
        await using (var writer = await ParquetWriter.CreateAsync(new ParquetSchema(add, metaData), stream))
        using (var rowGroup = writer.CreateRowGroup())
        {
            // Row 0 is an add action, row 1 the metaData action.
            await rowGroup.WriteAsync((DataField)add.Fields[0], new[] { "year=2024/part-0.parquet", null });
            await rowGroup.WriteAsync((DataField)metaData.Fields[0], new[] { null, schema });
            await rowGroup.WriteAsync(((ListField)metaData.Fields[1]).Item as DataField, new[] { null, "year" }, new[] { 0, 0 });
        }
        Write(Path.Combine(log, "00000000000000000005.json"), MetaDataLine(schema.Replace("\"price\"", "\"old_price\"")) + "\n");
        Write(Path.Combine(log, "00000000000000000011.json"),
            MetaDataLine(schema.Replace("]}", ",{\"name\":\"note\",\"type\":\"string\",\"nullable\":true,\"metadata\":{}}]}")) + "\n");
        return folder;
    }

    public static string MetaDataLine(string schema) =>
        "{\"metaData\":{\"id\":\"t\",\"format\":{\"provider\":\"parquet\"},\"schemaString\":" +
        System.Text.Json.JsonSerializer.Serialize(schema) + ",\"partitionColumns\":[\"year\"]}}";
}
