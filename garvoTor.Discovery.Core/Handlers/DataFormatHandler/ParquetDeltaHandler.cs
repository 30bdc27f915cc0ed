using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.Models.DataStructureModels;
using Newtonsoft.Json.Linq;
using Parquet;
using Parquet.Data;
using Parquet.Schema;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace garvoTor.Discovery.Core.Handlers.DataFormatHandler
{
    public partial class ParquetDeltaHandler
    {
        // The .json and .checkpoint.parquet files with contain the schema which we will need to discover.
        // The columns have to be renamed according to their actual name hence we only need to check the latest checkpoint file
        // All json files later than the last checkpoint will have a higher version hence have to be read to get the latest schema.
        private const string DeltaLogFolderName = "_delta_log";

        private readonly IFileStorage _fileStorage;

        public static readonly string MultipleFoldersPathType = "Directory With Multiple Entities (Delta or Parquet)";
        public static readonly string DeltaParquetEntityPathType = "Folder for a Single Entity (Delta or Parquet)";
        public static readonly string SingleFileFilePathType = "Single File (Parquet only)";

        /// <summary>
        /// Creates a new instance of the <see cref="ParquetDeltaHandler"/> class with the specified file storage implementation.
        /// </summary>
        /// <param name="fileStorage">
        /// The file storage implementation used by the handler for file operations.
        /// </param>
        public ParquetDeltaHandler(IFileStorage fileStorage)
        {
            _fileStorage = fileStorage;
        }

        /// <summary>
        /// Analyzes the specified path and constructs a source system model containing metadata about its entities and schema,
        /// based on the provided name and path type.
        /// </summary>
        /// <param name="name">The name to assign to the source system model.</param>
        /// <param name="path">The file system path to analyze. The content and type of this path determine the analysis behavior.</param>
        /// <param name="pathType">
        /// Specifies how to interpret the provided path. Use a constant equal to <see cref="MultipleFoldersPathType"/> to indicate a folder containing multiple entities, <see cref="SingleFileFilePathType"/> to indicate a single file, or <see cref="DeltaParquetEntityPathType"/> to indicate a single entity folder.
        /// </param>
        /// <returns>
        /// A <see cref="SourceSystemModel"/> instance populated with metadata derived from the analysis of the specified path and path type.
        /// The model will include information about discovered entities and their schema.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown if the specified path is not valid for the given path type or refers to a file or folder that does not contain the expected file or folder structure.
        /// </exception>
        public async Task<SourceSystemModel> Handle(string name, string path, string pathType)
        {
            string systemType = pathType != SingleFileFilePathType && await ContainsDeltaAsync(path, CancellationToken.None) ? "Delta" : "Parquet";
            var system = new SourceSystemModel(Guid.NewGuid().ToString(), name, systemType, systemType);

            // The folder contains multiple entities, each in its own subfolder
            if (pathType.Equals(MultipleFoldersPathType))
            {
                system.SourceObjectModels = await HandleMultipleEntities(path);
            }
            else if (path.ToLower().EndsWith(".parquet") && pathType.Equals(SingleFileFilePathType))
            {
                system.SourceObjectModels = await HandleSingleParquetFile(path);
            }
            else if (await _fileStorage.DirectoryExists(path) && pathType.Equals(DeltaParquetEntityPathType))
            {
                system.SourceObjectModels = await HandleSingleEntity(path);
            }
            else
            {
                throw new ArgumentException("Discovery not possible. Please check the input path attribute!");
            }

            return system;
        }

        private async Task<List<SourceObjectModel>> HandleMultipleEntities(string path)
        {
            var sourceObjects = new List<SourceObjectModel>();
            if (!await _fileStorage.DirectoryExists(path))
            {
                throw new DirectoryNotFoundException($"Directory not found: {path}");
            }

            var entityDirectories = await _fileStorage.ListDirectories(path);

            foreach (var entityDirectory in entityDirectories)
            {
                var sourceObject = new SourceObjectModel(entityDirectory.Name.Trim('/'), "default")
                {
                    SourceFieldModels = await ReadSchemaForEntity(entityDirectory, CancellationToken.None)
                };
                sourceObjects.Add(sourceObject);
            }
            return sourceObjects;
        }

        /// <summary>
        /// Handles the discovery of a single parquet file at the specified path.
        /// The file is not part of a Delta lake.
        /// </summary>
        /// <param name="path">The path to the single parquet file to be handled. Must point to an existing file.</param>
        /// <returns>A list containing a single <see cref="SourceObjectModel"/> representing the discovered parquet file and its schema.</returns>
        /// <exception cref="FileNotFoundException">Thrown if the specified path does not point to an existing file.</exception>
        private async Task<List<SourceObjectModel>> HandleSingleParquetFile(string path)
        {
            var sourceObjects = new List<SourceObjectModel>();
            if (!await _fileStorage.FileExists(path))
            {
                throw new FileNotFoundException("File not found: " + path);
            }
            using var ms = await _fileStorage.OpenRead(path, CancellationToken.None);
            var sourceObject = new SourceObjectModel(Path.GetFileNameWithoutExtension(path), "default")
            {
                SourceFieldModels = await ReadParquetStreamAsync(ms)
            };
            sourceObjects.Add(sourceObject);
            return sourceObjects;
        }

        private async Task<List<SourceObjectModel>> HandleSingleEntity(string path)
        {
            var sourceObjects = new List<SourceObjectModel>();
            if (!await DirectoryContainsParquetFilesOrPartitions(path))
            {
                throw new ArgumentException("Discovery failed. Check the input path for a parquet file or partition definition.");
            }

            var sourceObject = new SourceObjectModel(Path.GetFileName(path.TrimEnd('/')), "default")
            {
                SourceFieldModels = await ReadSchemaForEntity(path, CancellationToken.None)
            };
            sourceObjects.Add(sourceObject);
            return sourceObjects;
        }

        private async Task<bool> DirectoryContainsParquetFilesOrPartitions(string path)
        {
            var parquetFiles = await _fileStorage.ListFiles(path, "*.parquet");
            if (parquetFiles.Count > 0)
            {
                return true;
            }

            // Check for Hive-style partitions (e.g., year=2024, month=01)
            string placeHolder = "XXX=YYY";
            string pattern = placeHolder.Replace("XXX", @"\w+").Replace("YYY", @"[\w-]+");
            Regex hivePartitionRegex = new Regex("^" + pattern + "$", RegexOptions.None, TimeSpan.FromSeconds(1));
            var directories = await _fileStorage.ListDirectories(path);
            foreach (var dir in directories)
            {
                var folderName = dir.Name.Trim('/');
                if (hivePartitionRegex.IsMatch(folderName))
                {
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> ContainsDeltaAsync(string? path, CancellationToken cancellationToken)
        {
            if (path == null)
            {
                return false;
            }
            if (!path.EndsWith('/'))
            {
                path += "/";
            }
            // Direct check
            if (await _fileStorage.DirectoryExists(new IOPath(path, DeltaLogFolderName), cancellationToken))
            {
                return true;
            }

            // Check subdirectories
            var subDirs = await _fileStorage.ListDirectories(new IOPath(path), recursive: false, cancellationToken);
            foreach (var dir in subDirs)
            {
                if (await _fileStorage.DirectoryExists(new IOPath(dir, DeltaLogFolderName), cancellationToken))
                {
                    return true;
                }
            }
            return false;
        }

        private async Task<List<SourceFieldModel>> ReadSchemaForEntity(string entityFolder, CancellationToken cancellationToken)
        {
            if (await ContainsDeltaAsync(entityFolder, cancellationToken))
            {
                return await ReadSchemaFromDeltaLog(entityFolder, cancellationToken);
            }

            // Fallback to the parquet schema
            return await ReadSchemaFromParquet(entityFolder, cancellationToken);
        }

        /// <summary>
        /// Reads the table schema from the Hive checkpoint and the newest json files of a Delta lake.
        /// </summary>
        /// <param name="entityFolder">The folder of the Delta table.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns>Enumerable containing source field models.</returns>
        private async Task<List<SourceFieldModel>> ReadSchemaFromDeltaLog(string entityFolder, CancellationToken cancellationToken)
        {
            var result = new List<SourceFieldModel>();
            string? versionAtCheckpoint = null;

            // Find the latest checkpoint
            var checkpointFiles = await _fileStorage.ListFiles(new IOPath(entityFolder).Combine(DeltaLogFolderName), "*.checkpoint.parquet", cancellationToken: cancellationToken);
            var lastCheckpointFile = checkpointFiles.OrderByDescending(f => f.Name).FirstOrDefault();
            if (lastCheckpointFile != null)
            {
                // Read the checkpoint parquet stream
                using var ms = await _fileStorage.OpenRead(lastCheckpointFile.Path, cancellationToken);
                result.AddRange(await ReadCheckpointStream(ms));
                versionAtCheckpoint = Path.GetFileName(lastCheckpointFile).Split('.')[0];
            }

            var deltaJsonLogFiles = await GetJsonFiles(entityFolder, versionAtCheckpoint);
            // Read all subsequent .json files (after the checkpoint)
            if (!deltaJsonLogFiles.Any())
            {
                return result; // No json files found
            }
            var dict = new Dictionary<string, SchemaField>();
            // In log order, so the newest metaData action is read last.
            foreach (string file in deltaJsonLogFiles.OrderBy(f => f.Name))
            {
                var fileText = await _fileStorage.ReadText(file, Encoding.UTF8, cancellationToken);
                if (fileText != null)
                {
                    foreach (var line in fileText.Split('\n'))
                    {
                        ParseLineAndAddToDict(line, dict);
                    }
                }
            }
            // A metaData action after the checkpoint holds the whole newer schema, so it replaces the
            // checkpoint's fields rather than adding to them.
            if (dict.Count > 0)
            {
                result = dict.Select(f => f.Value.ToSourceFieldModel()).ToList();
            }
            return result;
        }

        private async Task<List<SourceFieldModel>> ReadSchemaFromParquet(string entityFolder, CancellationToken cancellationToken)
        {
            var result = new List<SourceFieldModel>();
            var entityFolderIOPath = new IOPath(entityFolder);
            var deltaParquetLogFiles = await _fileStorage.ListFiles(entityFolderIOPath, "*.parquet", true, cancellationToken);

            // Get the last modified parquet File
            // This could be a problem when schemas of the partitions are different. But not sure how hive style partitioned data would differ...
            var lastParquetFile = deltaParquetLogFiles.OrderByDescending(f => f.LastModificationTime).FirstOrDefault();
            if (lastParquetFile == null)
            {
                return result;
            }
            using var ms = await _fileStorage.OpenRead(lastParquetFile.Path, cancellationToken);
            result.AddRange(await ReadParquetStreamAsync(ms));

            // Add the partition columns
            string partitionInfo = GetPartitionInfo(lastParquetFile.Path.Parent.NLS, entityFolderIOPath.NLS);
            if (!string.IsNullOrEmpty(partitionInfo))
            {
                var partitions = partitionInfo.Split('/').Select(x => x.Split('=')[0]).ToList();
                if (partitions.Count > 0)
                {
                    result.AddRange(partitions.Select((key, index) => new SourceFieldModel(key, new Datatype("string", string.Empty, string.Empty, string.Empty, false), false)
                    {
                        Attributes = [new Attributes("PartitionOrder", (index + 1).ToString())] // PartitionOrder is used to order the partitions 
                    }));
                }
            }
            return result;
        }

        private static async Task<List<SourceFieldModel>> ReadParquetStreamAsync(Stream stream)
        {
            var result = new List<SourceFieldModel>();
            await using var reader = await ParquetReader.CreateAsync(stream);
            var fieldDescriptionsMetadata = GetFieldDescriptionsFromMetadata(reader.Metadata?.KeyValueMetadata);
            foreach (var field in reader.Schema.GetDataFields())
            {
                var fieldModel = ParseSourceFieldModel(field);
                fieldModel.Description = fieldDescriptionsMetadata.GetValueOrDefault(field.Name);
                result.Add(fieldModel);
            }
            return result;
        }

        /// <summary>
        /// Reads the last checkpoint parquet file from a databricks delta table.<br/>
        /// The schema is stored in the metadata attribute.<br/>
        /// The field names have to be renamed by their true names defined in the "delta.columnMapping.physicalName" attributes.
        /// </summary>
        /// <param name="stream">The stream to the checkpoint.parquet file</param>
        /// <returns>The field properties of the schema in a <see cref="SourceFieldModel"/> format.</returns>
        private static async Task<List<SourceFieldModel>> ReadCheckpointStream(Stream stream)
        {
            var result = new List<SourceFieldModel>();
            await using var reader = await ParquetReader.CreateAsync(stream);
            using var rowGroupReader = reader.OpenRowGroupReader(0);
            var columns = reader.Schema.GetDataFields();
            // Extract partition columns
            var partitionColumns = columns
                .FirstOrDefault(c => c.Path.ToList().Contains("partitionColumns", StringComparer.InvariantCultureIgnoreCase) &&
                                 c.Path.FirstPart.Equals("metaData", StringComparison.InvariantCultureIgnoreCase));
            // Extract schema
            var schemaString = columns
                .FirstOrDefault(c => c.Name.Equals("schemaString", StringComparison.InvariantCultureIgnoreCase) &&
                                     c.Path.FirstPart.Equals("metaData", StringComparison.InvariantCultureIgnoreCase));

            if (schemaString is not null && (await ReadDefinedStringsAsync(rowGroupReader, schemaString)).FirstOrDefault() is string definedString)
            {
                // Add extracted fields to the dictionary
                var dict = new Dictionary<string, SchemaField>();
                ParseSchemaString(definedString, dict, partitionColumns is null ? null : await ReadDefinedStringsAsync(rowGroupReader, partitionColumns));
                result.AddRange(dict.Select(item => item.Value.ToSourceFieldModel()));
            }

            return result;
        }

        /// <summary>
        /// The values of a string column in the row group that are not null; only the metaData row
        /// of a checkpoint holds them.
        /// </summary>
        private static async Task<string[]> ReadDefinedStringsAsync(ParquetRowGroupReader rowGroupReader, DataField field)
        {
            var values = new string[rowGroupReader.GetMetadata(field)!.MetaData!.NumValues];
            await rowGroupReader.ReadAsync(field, values.AsMemory(), new int[values.Length]);
            return values.Where(value => value is not null).ToArray();
        }

        private static SourceFieldModel ParseSourceFieldModel(DataField field)
        {
            // Normalize type
            string fieldType;
            // Parquet.Net 6 reads text and binary columns as ReadOnlyMemory of char and byte.
            string clrType = field.ClrType == typeof(ReadOnlyMemory<char>) ? "string"
                : field.ClrType == typeof(ReadOnlyMemory<byte>) ? "byte[]"
                : field.ClrType.Name.ToLower();
            var schemaElement = field.SchemaElement;

            if (clrType == "datetime")
            {
                if (schemaElement?.LogicalType?.DATE != null)
                {
                    fieldType = "date";
                }
                else if (schemaElement?.LogicalType == null && schemaElement?.Type == Parquet.Meta.Type.INT96)
                {
                    fieldType = "timestamp";
                }
                else if (schemaElement?.LogicalType?.TIMESTAMP != null)
                {
                    fieldType = "timestamp";
                    if (schemaElement?.LogicalType?.TIMESTAMP?.IsAdjustedToUTC == true)
                    {
                        // Keep timestamp for UTC-adjusted timestamps
                        // No neet to change fieldType
                    }
                    else
                    {
                        // Use timestamp_ntz for non-UTC (local) timestamps
                        fieldType = "timestamp_ntz";
                    }
                }
                else
                {
                    fieldType = clrType;
                }
            }
            else
            {
                fieldType = clrType;
            }

            string? precision = schemaElement?.Precision.ToString();
            string? scale = schemaElement?.Scale.ToString();
            return new SourceFieldModel(field.Name, new Datatype(fieldType, string.Empty, precision ?? string.Empty, scale ?? string.Empty, field.IsNullable));
        }

        private static Dictionary<string, string> GetFieldDescriptionsFromMetadata(List<Parquet.Meta.KeyValue>? keyValueMetadata)
        {
            var descriptions = new Dictionary<string, string>();

            if (keyValueMetadata == null)
            {
                return descriptions;
            }

            var rowMetadata = keyValueMetadata.Find(m => m.Key == "org.apache.spark.sql.parquet.row.metadata")?.Value;

            if (rowMetadata == null)
            {
                return descriptions;
            }

            var fields = JObject.Parse(rowMetadata)["fields"];

            if (fields == null)
            {
                return descriptions;
            }

            foreach (var field in fields)
            {
                var name = field["name"]?.Value<string>();
                var comment = field["metadata"]?["comment"]?.Value<string>();

                if (name != null && comment != null)
                {
                    descriptions.Add(name, comment);
                }
            }

            return descriptions;
        }

        private async Task<IEnumerable<IOEntry>> GetJsonFiles(string filePath, string? checkpoint)
        {
            var files = await _fileStorage.ListFiles(new IOPath(filePath, DeltaLogFolderName), "*.json");

            if (checkpoint == null)
            {
                return files;
            }

            // Keep the files after the checkpoint, e.g. "0000000582.json" for checkpoint "0000000581"
            return files.Where((f) => f.Name.CompareTo(checkpoint + ".json") > 0);
        }

        /// <summary>
        /// Parses a line of json from a databricks delta table.<br/>
        /// The schema is stored in the metadata attribute.<br/>
        /// The field names have to be renamed to their true names defined in the "delta.columnMapping.physicalName" attributes.
        /// </summary>
        /// <param name="line">A line of the Delta log json file.</param>
        /// <param name="dict">The dictionary the parsed fields are merged into.</param>
        private static void ParseLineAndAddToDict(string line, Dictionary<string, SchemaField> dict)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }
            // Add schema to result
            var json = JObject.Parse(line);
            // Extract partition columns
            var partitionColumns = json["metaData"]?["partitionColumns"]?.Values<string>();
            // Extract schema
            var schemaString = json["metaData"]?["schemaString"]?.Value<string>();

            // Each metaData action holds the whole schema, so it replaces the fields read before it.
            if (schemaString != null)
            {
                dict.Clear();
                ParseSchemaString(schemaString, dict, partitionColumns != null ? partitionColumns.ToArray() : null);
            }
        }

        /// <summary>
        /// Parses a delta schema and merges the data into the provided dictionary.
        /// This method replaces name and order of the partition columns, converts structs into the target dictionary.
        /// </summary>
        /// <param name="schemaString">The metadata schema string.</param>
        /// <param name="dict">The dictionary for partition columns.</param>
        /// <param name="partitionColumns">The partition column names.</param>
        private static void ParseSchemaString(string schemaString, Dictionary<string, SchemaField> dict, string[]? partitionColumns)
        {
            var fields = JObject.Parse(schemaString)["fields"];
            if (fields == null)
            {
                return;
            }
            var partitionColumnsList = partitionColumns?.ToList();
            foreach (var field in fields)
            {
                var physicalName = field["metadata"]?["delta.columnMapping.physicalName"]?.Value<string>();
                string? name = field["name"]?.Value<string>();
                // Nested types are JSON objects; they take the kind they name, such as "struct".
                string type = ((field["type"] as JObject)?["type"] ?? field["type"])?.Value<string>() ?? string.Empty;
                var fieldType = type;
                int? precision = null;
                int? scale = null;

                // Handle decimal(19,4) and similar types
                if (type.StartsWith("decimal"))
                {
                    fieldType = "decimal";
                    (precision, scale) = ParseDecimalTypeString(type);
                }

                bool nullable = field["nullable"]?.Value<bool>() ?? false;

                if (name != null)
                {
                    int? indexInPartition = partitionColumnsList?.IndexOf(name);

                    var sourceField = new SchemaField
                    {
                        LogicalName = name, // from schemaString
                        Type = fieldType,
                        Nullable = nullable,
                        IndexInPartition = indexInPartition, // Partition system
                    };
                    if (precision.HasValue)
                    {
                        sourceField.Precision = precision.ToString()!;
                    }
                    if (scale.HasValue)
                    {
                        sourceField.Scale = scale.ToString()!;
                    }

                    // the column structure can change especially partition columns -> update required
                    dict.Remove(physicalName ?? name);
                    dict.Add(physicalName ?? name, sourceField);
                }
            }
        }

        private sealed class SchemaField
        {
            public string LogicalName { get; set; } = string.Empty;
            public string Type { get; set; } = string.Empty;
            public bool Nullable { get; set; }
            public string Precision { get; set; } = string.Empty;
            public string Scale { get; set; } = string.Empty;
            public int? IndexInPartition { get; set; } // Partition Order in DB metadata

            public SourceFieldModel ToSourceFieldModel()
            {
                SourceFieldModel sourceFieldModel = new SourceFieldModel(
                    this.LogicalName,
                    new Datatype(this.Type, string.Empty, this.Precision, this.Scale, this.Nullable),
                    false
                );
                if (IndexInPartition != null && IndexInPartition >= 0)
                {
                    sourceFieldModel.Attributes = [new Attributes("PartitionOrder", (IndexInPartition + 1).ToString())];
                }
                return sourceFieldModel;
            }
        }

        private static string GetPartitionInfo(string filePath, string entityFolder) => filePath.Replace(entityFolder, string.Empty).Trim('/').Replace(Path.DirectorySeparatorChar, '/');

        /// <summary>
        /// Parses a decimal column type string into its precision and scale
        /// </summary>
        /// <param name="typeString">Column type string</param>
        /// <returns>
        /// A tuple containing:<br/>
        /// - precision: the precision value, if specified<br/>
        /// - scale: the scale value, if specified
        /// </returns>
        private static (int? precision, int? scale) ParseDecimalTypeString(string typeString)
        {
            // Example: "decimal(19,4)" --> precision = 19, scale = 4
            var decimalRegex = DecimalRegex();
            var match = decimalRegex.Match(typeString);
            if (match.Success && match.Groups.Count == 3)
            {
                var precision = int.Parse(match.Groups[1].Value);
                var scale = int.Parse(match.Groups[2].Value);
                return (precision, scale);
            }
            return (null, null);
        }

        [GeneratedRegex(@"decimal\((\d+),(\d+)\)", RegexOptions.IgnoreCase, "de-DE")]
        private static partial Regex DecimalRegex();
    }
}
