/*
 * Describes a Delta Parquet folder reached by a path and path type alone, both marked
 * RequiredValidation. The Guid-only constructor empties them, and Clone copies them through the
 * JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class DeltaParquetFolderModel : BaseDiscoveryModel
{
    /// <summary>
    /// Takes filePath before filePathType, and Clone follows that order.
    /// </summary>
    [JsonConstructor]
    public DeltaParquetFolderModel(Guid id, string name, string filePath, string filePathType, DateTime? lastExecutionTime)
        : base(id, name, lastExecutionTime)
    {
        FilePathType = filePathType;
        FilePath = filePath;
    }

    public DeltaParquetFolderModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(FilePathType))]
    public string FilePathType { get; set; }

    [RequiredValidation(nameof(FilePath))]
    public string FilePath { get; set; }

    public override object Clone()
    {
        return new DeltaParquetFolderModel(Id, Name, FilePath, FilePathType, LastExecutionTime);
    }
}
