/*
 * Describes a CSV source read from a directory path, with the same parsing settings as the cloud
 * CSV models but no credentials, so nothing here is JsonIgnore. The Guid-only constructor empties
 * every string, and Clone copies all values through the JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class CsvDirectoryModel : BaseDiscoveryModel
{
    /// <summary>
    /// These are verbatim literals holding escape text, such as backslash-n, not control
    /// characters.
    /// </summary>
    public static readonly string NewLine = @"\n";
    public static readonly string CarriageReturnNewLine = @"\r\n";
    public static readonly string CarriageReturn = @"\r";

    /// <summary>
    /// Takes filePath before filePathType, the reverse of DeltaParquetAwsModel; the assignment
    /// order in the body doesn't matter, but callers must match this parameter list.
    /// </summary>
    [JsonConstructor]
    public CsvDirectoryModel(Guid id, string name, string filePath, string filePathType, string columnDelimiter, string length,
        string fieldQuote, string rowDelimiter, DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        FilePathType = filePathType;
        FilePath = filePath;
        ColumnDelimiter = columnDelimiter;
        Length = length;
        FieldQuote = fieldQuote;
        RowDelimiter = rowDelimiter;
    }

    public CsvDirectoryModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(FilePathType))]
    public string FilePathType { get; set; }

    [RequiredValidation(nameof(FilePath))]
    public string FilePath { get; set; }

    [RequiredValidation(nameof(ColumnDelimiter))]
    public string ColumnDelimiter { get; set; }

    [NumericValidation(nameof(Length))]
    public string Length { get; set; }

    [SingleCharValidation(nameof(FieldQuote))]
    public string FieldQuote { get; set; }

    [RequiredValidation(nameof(RowDelimiter))]
    public string RowDelimiter { get; set; }

    public override object Clone()
    {
        // FilePath is passed before FilePathType to match the constructor's parameter order.
        return new CsvDirectoryModel(Id, Name, FilePath, FilePathType, ColumnDelimiter, Length, FieldQuote,
            RowDelimiter, LastExecutionTime);
    }
}
