/*
 * Describes a directory of JSON files and the delimiter used for nested JSON. The Guid-only
 * constructor leaves both strings empty, and Clone copies them with the same Id.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class JsonDirectoryModel : BaseDiscoveryModel
{
    [JsonConstructor]
    public JsonDirectoryModel(Guid id, string name, string directory, string nestedJsonDelimiter, DateTime? lastExecutionTime)
        : base(id, name, lastExecutionTime)
    {
        Directory = directory;
        NestedJsonDelimiter = nestedJsonDelimiter;
    }

    public JsonDirectoryModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Directory))]
    public string Directory { get; set; }

    /// <summary>
    /// This property carries SingleCharValidation instead of RequiredValidation, like FieldQuote in
    /// the CSV models.
    /// </summary>
    [SingleCharValidation(nameof(NestedJsonDelimiter))]
    public string NestedJsonDelimiter { get; set; }

    public override object Clone()
    {
        return new JsonDirectoryModel(Id, Name, Directory, NestedJsonDelimiter, LastExecutionTime);
    }
}
