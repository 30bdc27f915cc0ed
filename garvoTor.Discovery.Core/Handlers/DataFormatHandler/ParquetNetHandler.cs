/*
 * Reads the column schema of a Parquet stream into one SourceFieldModel per data field.
 * ReadParquetStream opens the reader and blocks until it is ready. It collects column comments
 * from the Spark row metadata, passes each field through ParseSourceFieldModel and attaches the
 * matching comment as its description. ParseSourceFieldModel starts from the lower-cased CLR type
 * name, renames date and timestamp columns, and stores timestamp details as attributes.
 */
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;

using Parquet;
using Parquet.Meta;
using Parquet.Schema;
using Newtonsoft.Json.Linq;
using garvoTor.Discovery.Models.DataStructureModels;

namespace garvoTor.Discovery.Core.Handlers.DataFormatHandler
{
    public static class ParquetNetHandler
    {
        public static SourceFieldModel ParseSourceFieldModel(DataField field)
        {
            // check for some known physical types
            string type;
            string fieldTypeName = field.ClrType.Name.ToLower();
            List<Attributes> attributes = new();

            SchemaElement fieldSchema = field.SchemaElement;

            // Case guards are tried in order, so a DateTime or Int64 column with a DATE logical
            // type becomes "date" before the timestamp case is checked.
            switch (fieldTypeName)
            {
                // A DATE logical type, on a DateTime or an Int64 column, is reported as a date.
                case "datetime" when fieldSchema?.LogicalType?.DATE is not null:
                case "int64" when fieldSchema?.LogicalType?.DATE is not null:
                    type = "date";
                    break;
                // The guard covers both type names, and && binds tighter than ||. An INT96 column
                // with no logical type therefore becomes "timestamp" with IsAdjustedToUTC "false"
                // and no Unit attribute.
                case "int64" or "datetime" when (fieldSchema?.LogicalType is null &&
                                   fieldSchema?.Type is Parquet.Meta.Type.INT96 ||
                                   fieldSchema?.LogicalType?.TIMESTAMP is not null):
                    // "physical" type is actually "timestamp", give it the right name here
                    type = "timestamp";

                    // "true" only when a TIMESTAMP logical type exists and its UTC flag is true;
                    // otherwise "false".
                    string isAdjustedToUtc = fieldSchema?.LogicalType?.TIMESTAMP?.IsAdjustedToUTC != true
                        ? "false" : "true";
                    attributes.Add(new Attributes("IsAdjustedToUTC", isAdjustedToUtc));

                    // The first unit found, checked from nanos to millis, is recorded; if none is
                    // set, no Unit attribute is added.
                    if (fieldSchema?.LogicalType?.TIMESTAMP?.Unit.NANOS is not null)
                        attributes.Add(new Attributes("Unit", "NanoSeconds"));
                    else if (fieldSchema?.LogicalType?.TIMESTAMP?.Unit.MICROS is not null)
                        attributes.Add(new Attributes("Unit", "MicroSeconds"));
                    else if (fieldSchema?.LogicalType?.TIMESTAMP?.Unit.MILLIS is not null)
                        attributes.Add(new Attributes("Unit", "MilliSeconds"));

                    break;
                // For example, an Int32 column becomes "int32", and a DateTime with no date or
                // timestamp information stays "datetime".
                default:
                    type = fieldTypeName;
                    break;
            }

            // These are null only when the field has no schema element, and then become empty
            // strings.
            string? precision = fieldSchema?.Precision.ToString();
            string? scale = fieldSchema?.Scale.ToString();

            // Attributes stays null unless the timestamp case added entries.
            SourceFieldModel sourceField = new(
                field.Name,
                new Datatype(type, string.Empty, precision ?? string.Empty, scale ?? string.Empty, field.IsNullable)
                {
                    Attributes = attributes.Count == 0 ? null : attributes
                },
                false
            );

            return sourceField;
        }

        public static List<SourceFieldModel> ReadParquetStream(Stream stream)
        {
            List<SourceFieldModel> fieldList = new();

            // .Result blocks the caller until the reader is open.
            ParquetReader reader = Task.Run(() => ParquetReader.CreateAsync(stream)).Result;

            // Null metadata yields an empty map, so every description is null.
            Dictionary<string, string> fieldDescMap = GetFieldDescriptionsFromMetadata(reader.Metadata?.KeyValueMetadata);

            foreach (DataField field in reader.Schema.GetDataFields())
            {
                SourceFieldModel sourceField = ParseSourceFieldModel(field);
                // A field with no comment gets a null description.
                sourceField.Description = fieldDescMap.GetValueOrDefault(field.Name);

                fieldList.Add(sourceField);
            }

            // ParquetReader is only asynchronously disposable; this waits for it like the open.
            reader.DisposeAsync().AsTask().Wait();
            return fieldList;
        }

        /// <summary>
        /// Returns an empty map when there is no metadata, no Spark row-metadata entry, or no
        /// "fields" array.
        /// </summary>
        private static Dictionary<string, string> GetFieldDescriptionsFromMetadata(List<KeyValue> keyValueMetadata)
        {
            var descriptions = new Dictionary<string, string>();

            if (keyValueMetadata is null)
                return descriptions;

            var sparkSchemaJson = keyValueMetadata.Find(m => m.Key == "org.apache.spark.sql.parquet.row.metadata")?.Value;
            if (sparkSchemaJson is null)
                return descriptions;

            var metadataObj = JObject.Parse(sparkSchemaJson)["fields"];
            if (metadataObj is null)
                return descriptions;

            // iterate over all fields
            foreach (var item in metadataObj)
            {
                // get columns name and description
                var name = item["name"]?.Value<string>();
                var comment = item["metadata"]?["comment"]?.Value<string>();

                // A field is kept only when it has both a name and a comment.
                if (name is not null && comment is not null)
                    descriptions.Add(name, comment);
            }

            return descriptions;
        }
    }
}
