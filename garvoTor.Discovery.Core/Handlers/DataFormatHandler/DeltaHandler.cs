using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace garvoTor.Discovery.Core.Handlers.DataFormatHandler
{
    /// <summary>
    /// Reads column schemas out of Delta table log lines.
    /// </summary>
    public static class DeltaHandler
    {
        public static readonly string MultipleFoldersPathType = "Directory With Multiple Entities (Delta or Parquet)";
        public static readonly string DeltaParquetEntityPathType = "Folder for a Single Entity (Delta or Parquet)";
        public static readonly string SingleFileFilePathType = "Single File (Parquet only)";

        /// <summary>
        /// Applies one JSON log line to ht; a later metaData line overrides earlier entries with
        /// the same key, so lines should be fed in log order.
        /// </summary>
        public static void ParseLineAndAddToHashtable(
           string line,
           Dictionary<string, (string Name, string Type, bool Nullable)> ht
           )
        {
            // parse the JSON line into a JObject
            var jsonObj = JObject.Parse(line);

            // first check for metaData
            var metaData = jsonObj["metaData"]?["schemaString"]?.Value<string>();

            // Lines without a schema, such as add or remove actions, leave ht unchanged.
            if (metaData is null)
                return;

            // parse metaData item
            var metaDataObj = JObject.Parse(metaData)["fields"];
            // we can now parse the metaDataObj like we did with the JObject

            // null guard, e.g. if there are virtual columns or the metaData section isn't filled correctly
            if (metaDataObj is null)
                return;

            // iterate over all fields
            foreach (var item in metaDataObj)
            {
                // get physical name
                var physicalName = item["metadata"]?["delta.columnMapping.physicalName"]?.Value<string>();

                // get columns name and type (logical name)
                var name = item["name"]?.Value<string>();
                // Nested types are JSON objects, not strings; they take the kind they name, such as
                // "struct", "array" or "map".
                var type = ((item["type"] as JObject)?["type"] ?? item["type"])?.Value<string>() ?? string.Empty;

                // rename "decimal(x,y)" to "decimal", as that won't be accepted before python/fastapi
                type = System.Text.RegularExpressions.Regex.Replace(type, @"decimal\(\d+,\d+\)", "decimal");

                // get nullable
                var nullable = item["nullable"]?.Value<bool>() ?? false;

                #region store in hashtable
                // null guard
                if (name is null) continue;

                // remove existing entry
                ht.Remove(physicalName ?? name);

                // add col to hashtable
                ht.Add(physicalName ?? name, (name, type, nullable));
                #endregion
            }
        }
    }
}
