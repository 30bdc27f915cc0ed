/*
 * Reads the tables and columns of one schema from the Databricks Unity Catalog REST API into a
 * SourceSystemModel. LoadSourceSystemDataAsync sends a bearer token, checks that the catalog and
 * then the schema exist, fetches the table list and maps each table and its columns through
 * ProcessDatabricksSourceFieldModel. Decimal precision and scale are parsed from the column's type
 * text by ParseDecimalType. The HttpClient comes from a virtual factory and is disposed when
 * loading ends.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;
using garvoTor.Discovery.Core.DiscoveryFileGenerators;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public partial class UnityCatalogService : BaseService<UnityCatalogModel>
{
    public UnityCatalogService(IDiscoveryFileGenerator generator, IRepository<UnityCatalogModel> repository, IMessenger messenger) : base(generator, repository, messenger)
    {
    }

    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(UnityCatalogModel model)
    {
        var sourceSystemModel = new SourceSystemModel(Guid.NewGuid().ToString(), model.Name, "Databricks Unity", "Databricks Unity");

        using var httpClient = CreateHttpClient();

        try
        {
            httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", model.PersonalAccessToken);
            // Request paths starting with / resolve against the host root, so any path part of
            // WorkspaceUrl is dropped.
            httpClient.BaseAddress = new Uri(model.WorkspaceUrl);

            // Check if catalog exists
            var catalogResponse = await httpClient.GetAsync($"/api/2.1/unity-catalog/catalogs/{model.CatalogName}");
            // A 404 becomes InvalidOperationException, which the catch below does not handle;
            // other failure codes raise HttpRequestException.
            if (catalogResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Console.WriteLine("Catalog not exists!");
                throw new InvalidOperationException("Catalog not exists!");
            }
            else
            {
                catalogResponse.EnsureSuccessStatusCode(); // Throws for other non-success codes
            }

            // Check if schema exists
            var schemaResponse = await httpClient.GetAsync($"/api/2.1/unity-catalog/schemas/{model.CatalogName}.{model.SchemaName}");
            if (schemaResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                Console.WriteLine("Schema not exists!");
                throw new InvalidOperationException("Schema not exists!");
            }
            else
            {
                schemaResponse.EnsureSuccessStatusCode(); // Throws for other non-success codes
            }

            // Retrieve tables
            var response = await httpClient.GetAsync($"/api/2.1/unity-catalog/tables?catalog_name={model.CatalogName}&schema_name={model.SchemaName}&include_browse=true");
            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync();

            // Only the exact text "{}" is treated as no tables; any other body without a tables
            // property makes GetProperty throw KeyNotFoundException.
            if (responseBody.Equals("{}"))
            {
                return sourceSystemModel;
            }

            var jsonResponse = JsonSerializer.Deserialize<JsonElement>(responseBody);
            var tables = jsonResponse.GetProperty("tables");

            foreach (var table in tables.EnumerateArray())
            {
                var tableName = table.GetProperty("name").GetString();

                // Tables with a null or empty name are skipped.
                if (!string.IsNullOrEmpty(tableName))
                {
                    
                    // The schema comes from the request model, and an absent or JSON null comment
                    // both give a null description.
                    var sourceObjectModel = new SourceObjectModel(tableName, model.SchemaName)
                    {
                        Description = table.TryGetProperty("comment", out var tableComment) && tableComment.ValueKind != JsonValueKind.Null
                            ? tableComment.GetString()
                            : null
                    };

                    if(table.TryGetProperty("columns", out var columns))
                    {
                        // Sorting by position makes field order independent of array order; a
                        // table without a columns property keeps an empty field list.
                        var orderedColumns = columns.EnumerateArray().OrderBy(c => c.GetProperty("position").GetInt32());
    
                        foreach (var column in orderedColumns)
                        {
                            sourceObjectModel.SourceFieldModels.Add(ProcessDatabricksSourceFieldModel(column));
                        }
                    }
                    sourceSystemModel.SourceObjectModels.Add(sourceObjectModel);
                }
            }
        }
        catch (HttpRequestException e)
        {
            // Only HTTP failures are logged; throw rethrows them with the stack trace intact.
            Console.WriteLine("Error Message: {0}", e.Message);
            throw;
        }

        return sourceSystemModel;
    }

    protected virtual HttpClient CreateHttpClient() => new HttpClient();

    // Generate the decimal(p,s) Regex
    [GeneratedRegex(@"decimal\((\d+),(\d+)\)")]
    private static partial Regex DecimalRegex();

    /// <summary>
    /// Takes the first decimal(p,s) anywhere in the text: "decimal(10,2)" gives (10, 2). A space
    /// after the comma or missing parentheses fails the match and throws ArgumentException; digits
    /// too large for int make int.Parse throw OverflowException.
    /// </summary>
    public static (int Precision, int Scale) ParseDecimalType(string decimalType)
    {
        var match = DecimalRegex().Match(decimalType);
        if (match.Success)
        {
            int precision = int.Parse(match.Groups[1].Value);
            int scale = int.Parse(match.Groups[2].Value);
            return (precision, scale);
        }

        throw new ArgumentException("Invalid decimal type format", nameof(decimalType));
    }

    private static SourceFieldModel ProcessDatabricksSourceFieldModel(JsonElement column)
    {
        // name, type_name, type_text and a boolean nullable must be present or GetProperty or
        // GetBoolean throws; primary_key counts as false when absent.
        var columnName = column.GetProperty("name").GetString() ?? String.Empty;
        var columnType = column.GetProperty("type_name").GetString()?.ToLower() ?? string.Empty;
        var isNullable = column.GetProperty("nullable").GetBoolean();
        var isPrimaryKey = column.TryGetProperty("primary_key", out var primaryKey) && primaryKey.GetBoolean();
        string precision = string.Empty;
        string scale = string.Empty;

        var typeText = column.GetProperty("type_text").GetString() ?? string.Empty;

        // Only types whose text starts with decimal get precision and scale; others keep both
        // empty, and length is always empty for this source.
        if (typeText.StartsWith("decimal"))
        {
            var (prec, sc) = ParseDecimalType(typeText);
            precision = prec.ToString();
            scale = sc.ToString();
        }

        var description = column.TryGetProperty("comment", out var comment) && comment.ValueKind != JsonValueKind.Null
            ? comment.GetString()
            : null;

        return new SourceFieldModel(columnName,
            new Datatype(columnType,
                String.Empty,
                precision,
                scale,
                isNullable),
            isPrimaryKey)
        {
            Description = description,
        };
    }
}
