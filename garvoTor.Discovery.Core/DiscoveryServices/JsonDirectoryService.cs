/*
 * Reads JSON Schema files, either one .json path or every file a directory returns, and turns each
 * schema into one source object whose fields are its properties under delimiter-joined names.
 * LoadSourceSystemDataAsync sets the shared _delimiter and hands each file to ProcessJsonFile,
 * which loads the schema and starts the recursive walk. ExtractProperties dispatches on the type
 * keyword to ExtractPropertiesOfArray or ExtractPropertiesOfObject; these call back into
 * ExtractProperties for each child and use CreateProperty to record fields. _delimiter is instance
 * state that the walk can change, so it carries over from one file to the next within a load.
 */
using garvoTor.Discovery.Core.DiscoveryFileGenerators;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Core.Services;
using Json.Schema;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.DAL;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.DiscoveryServices;

public class JsonDirectoryService(IDiscoveryFileGenerator generator, 
                                  IRepository<JsonDirectoryModel> repository, 
                                  IMessenger messenger,
                                  IFileSystem fileSystem,
                                  IJsonSchemaLoader jsonSchemaLoader) 
    : BaseService<JsonDirectoryModel>(generator, repository, messenger)
{
    /// <summary>
    /// Format values that replace the plain string type name of a field; matched case-insensitively
    /// against the schema's format keyword.
    /// </summary>
    private static readonly string[] SpecialStringFormats = ["date-time", "time", "date", "uuid"];

    /// <summary>
    /// Separator between parent and child names in flattened field names; reset from the model on
    /// each load and set to "." by ExtractPropertiesOfObject if still empty at the first nested
    /// property.
    /// </summary>
    private string _delimiter = string.Empty;
    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly IJsonSchemaLoader _jsonSchemaLoader = jsonSchemaLoader;

    public override async Task<SourceSystemModel> LoadSourceSystemDataAsync(JsonDirectoryModel model)
    {
        SourceSystemModel sourceSystemModel = new(Guid.NewGuid().ToString(), model.Name, "Json Schema", "Json Schema");

        // Double quotes are stripped from the configured path before it is checked or enumerated.
        string directoryPath = model.Directory.Replace("\"", "");
        _delimiter = model.NestedJsonDelimiter;
        // File reads and schema parsing are synchronous, so the whole walk runs on a thread-pool
        // task; a not-found exception thrown inside surfaces from this await.
        await Task.Run(() =>
        {
            // A path ending in .json, in any letter case, is treated as one schema file; anything
            // else must be an existing directory.
            if (directoryPath.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!_fileSystem.FileExists(directoryPath))
                {
                    throw new FileNotFoundException($"File not found: {directoryPath}");
                }
                sourceSystemModel.SourceObjectModels.Add(ProcessJsonFile(directoryPath));
            }
            else
            {
                if (!_fileSystem.DirectoryExists(directoryPath))
                {
                    throw new DirectoryNotFoundException($"Directory not found: {directoryPath}");
                }
                // Each file the file system returns for the directory is parsed as a schema and
                // becomes one source object, in the order returned.
                foreach (var filePath in _fileSystem.GetFiles(directoryPath))
                {
                    sourceSystemModel.SourceObjectModels.Add(ProcessJsonFile(filePath));
                }
            }
        });
        return sourceSystemModel;
    }

    private SourceObjectModel ProcessJsonFile(string filePath)
    {
        // The object is named after the file without its extension, e.g. orders.json gives orders,
        // under the fixed schema name default.
        SourceObjectModel sourceObjectModel = new(Path.GetFileNameWithoutExtension(filePath), "default");
        JsonSchema jsonSchemaDocument = _jsonSchemaLoader.LoadFromFile(filePath);
        string[] requiredProperties = [];
        // The root's required names, or an empty list, are handed to the walk; an array-typed root
        // uses them when recording its own field.
        if (jsonSchemaDocument.Keywords.Any(k => k is RequiredKeyword))
        {
            requiredProperties = [.. ((RequiredKeyword)jsonSchemaDocument.Keywords.First(k => k is RequiredKeyword)).Properties];
        }
        ExtractProperties(null, requiredProperties, sourceObjectModel, jsonSchemaDocument);

        // Checked after the walk, so a delimiter defaulted to "." while flattening nested
        // properties is also recorded on the object.
        if (!string.IsNullOrEmpty(_delimiter))
        {
            sourceObjectModel.Attributes = [
                new Attributes("NestedJsonDelimiter", _delimiter)
            ];
        }
        return sourceObjectModel;
    }

    private void ExtractProperties(string? parentName, string[] requiredProperties, SourceObjectModel sourceObjectModel, JsonSchema jsonSchema)
    {
        // A schema without a type keyword yields no field, and nothing below it is visited.
        var typeKeyword = jsonSchema.Keywords?.FirstOrDefault(k => k is TypeKeyword);
        if (jsonSchema.Keywords == null || typeKeyword == null)
        {
            return;
        }

        var typeName = (TypeKeyword)typeKeyword;
        if (typeName.Type == SchemaValueType.Array)
        {
            ExtractPropertiesOfArray(parentName, requiredProperties, sourceObjectModel, jsonSchema);
        }
        else
        {
            // Every non-array type takes the object path with the type enum's name, e.g. String or
            // Object, which CreateProperty compares case-insensitively and lowercases.
            ExtractPropertiesOfObject(parentName, requiredProperties, sourceObjectModel, jsonSchema, typeName.Type.ToString());
        }
    }

    private void ExtractPropertiesOfArray(string? parentName, string[] requiredProperties, SourceObjectModel sourceObjectModel, JsonSchema jsonSchema)
    {
        // A top-level array has no parent name, so it takes the schema title or, without one,
        // root; that name prefixes every item property.
        parentName ??= (jsonSchema.Keywords?.FirstOrDefault(k => k is TitleKeyword) as TitleKeyword)?.Value ?? "root";
        CreateProperty(parentName, requiredProperties, sourceObjectModel, jsonSchema, "array");

        // Without an items keyword only the array field itself is recorded.
        if (jsonSchema.Keywords?.FirstOrDefault(k => k is ItemsKeyword) is not ItemsKeyword itemsKeyword)
        {
            return;
        }

        // Handle simple array
        if (itemsKeyword.SingleSchema is { } singleItemSchema)
        {
            // The type name "items" stops ExtractPropertiesOfObject from adding a field for the
            // item schema, so only properties of object items appear, named under the array, e.g.
            // tags.label; a scalar item adds nothing.
            ExtractPropertiesOfObject(parentName, [], sourceObjectModel, singleItemSchema, "items");
        }

        // Handle complex array, ex: { "type": "array", "items": [{ "type": "int32" },{ "type": "boolean" },{ "type": "object" }] }
        var arrayItemSchemas = itemsKeyword.ArraySchemas;
        if (arrayItemSchemas != null && arrayItemSchemas.Count > 0)
        {
            foreach (var arrayItemSchema in arrayItemSchemas)
            {
                // Each positional item schema is walked like a single item schema, so properties
                // of all object items land under the same array name.
                ExtractPropertiesOfObject(parentName, [], sourceObjectModel, arrayItemSchema, "items");
            }
        }
    }

    private void ExtractPropertiesOfObject(string? parentName, string[] requiredProperties, SourceObjectModel sourceObjectModel, JsonSchema jsonSchema, string typeName)
    {
        if (jsonSchema.Keywords == null)
        {
            return;
        }

        // The root object (no parent) and array items get no field of their own; only named
        // properties do.
        if (typeName != "items" && parentName != null)
        {
            CreateProperty(parentName, requiredProperties, sourceObjectModel, jsonSchema, typeName);
        }

        if (jsonSchema.Keywords.Any(k => k is RequiredKeyword))
        {
            // A nested required list replaces the one passed in for this schema's children;
            // without one, the list passed in is used for them.
            requiredProperties = ((RequiredKeyword)jsonSchema.Keywords.First(k => k is RequiredKeyword)).Properties.ToArray();
        }

        var properties = jsonSchema.GetProperties();
        if (properties == null)
        {
            return;
        }

        foreach (var property in properties)
        {
            var propertyName = property.Key;
            if (parentName != null)
            {
                if (string.IsNullOrEmpty(_delimiter))
                {
                    _delimiter = ".";
                }
                // Parent customer and key address give customer.address, whose key city then gives
                // customer.address.city.
                propertyName = string.Join(_delimiter, [parentName, property.Key]);
            }
            ExtractProperties(propertyName, requiredProperties, sourceObjectModel, property.Value);
        }
    }

    private void CreateProperty(string fullPropertyName, string[] requiredProperties, SourceObjectModel sourceObjectModel, JsonSchema jsonSchema, string typeName)
    {
        // If the property is nested, we need to remove the parent name from the property name
        string propertyName;
        if (!string.IsNullOrEmpty(_delimiter))
        {
            int delimiterIndex = fullPropertyName.LastIndexOf(_delimiter, StringComparison.Ordinal);
            // Text after the last delimiter is the short name, e.g. customer.address.city gives
            // city, and it is this name that the required list is matched against.
            propertyName = delimiterIndex < 0 ? fullPropertyName : fullPropertyName[(delimiterIndex + _delimiter.Length)..];
        }
        else
        {
            propertyName = fullPropertyName;
        }

        List<Attributes> attributes = [];
        if (!string.IsNullOrEmpty(_delimiter))
        {
            if (fullPropertyName.Contains(_delimiter))
            {
                // Everything before the last delimiter becomes ParentTerm, e.g. customer.address;
                // names without the delimiter get no ParentTerm.
                var parentName = fullPropertyName[..fullPropertyName.LastIndexOf(_delimiter, StringComparison.Ordinal)];
                attributes.Add(new Attributes("ParentTerm", parentName));
            }
        }

        string maxLength = string.Empty;
        if (typeName.Equals("string", StringComparison.InvariantCultureIgnoreCase))
        {
            // Special string formats vs normal strings
            // date-time, time, date, uuid
            if (jsonSchema.Keywords?.Any(k => k is FormatKeyword) == true)
            {
                var format = (FormatKeyword)jsonSchema.Keywords.First(k => k is FormatKeyword);
                if (SpecialStringFormats.Contains(format.Value.Key, StringComparer.InvariantCultureIgnoreCase))
                {
                    // A recognised format replaces the type, so a date-time string is recorded as
                    // date-time rather than string.
                    typeName = format.Value.Key;
                }
            }

            if (jsonSchema.Keywords?.Any(k => k is MaxLengthKeyword) == true)
            {
                // Max length is read only for strings; other types leave it empty.
                maxLength = ((MaxLengthKeyword)jsonSchema.Keywords.First(k => k is MaxLengthKeyword)).Value.ToString();
            }
        }
        else
        {
            // Let's create just a single IsArray attribute here
            if (typeName.Equals("array", StringComparison.InvariantCultureIgnoreCase))
            {
                attributes.Add(new Attributes("IsArray", "true"));
            }
        }

        // The field is nullable unless its short name is required, takes the lowercased type name,
        // empty precision and scale, and false where MySqlService passes its primary-key flag.
        SourceFieldModel sourceFieldModel = new(fullPropertyName, 
                                                new Datatype(typeName.ToLower(), 
                                                             maxLength, 
                                                             string.Empty, 
                                                             string.Empty, 
                                                             !Array.Exists(requiredProperties, p => p == propertyName)), 
                                                false)
        {
            Attributes = attributes
        };
        sourceObjectModel.SourceFieldModels.Add(sourceFieldModel);
    }
}
