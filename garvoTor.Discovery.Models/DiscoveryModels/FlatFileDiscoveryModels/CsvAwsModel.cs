/*
 * Describes a CSV source stored in an S3 bucket: file location, parsing settings and an access key
 * pair, with a validation attribute on each of its own properties. The JSON constructor takes
 * every value. The Guid-only constructor fills every string with empty text and leaves
 * LastExecutionTime null. Clone rebuilds the object through the JSON constructor, so the copy
 * keeps the same Id and values but is a separate instance.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class CsvAwsModel : BaseDiscoveryModel
{
    /// <summary>
    /// These are verbatim literals, so each holds escape text, such as a backslash followed by n,
    /// rather than a control character.
    /// </summary>
    public static readonly string NewLine = @"\n";
    public static readonly string CarriageReturnNewLine = @"\r\n";
    public static readonly string CarriageReturn = @"\r";

    [JsonConstructor]
    public CsvAwsModel(Guid id, string name, string path, string pathType, string columnDelimiter, string length,
        string fieldQuote, string rowDelimiter, string s3Bucket, string accessKey, string secretAccessKey,
        DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        Path = path;
        PathType = pathType;
        ColumnDelimiter = columnDelimiter;
        Length = length;
        FieldQuote = fieldQuote;
        RowDelimiter = rowDelimiter;
        S3Bucket = s3Bucket;
        AccessKey = accessKey;
        SecretAccessKey = secretAccessKey;
    }

    public CsvAwsModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Path))]
    public string Path { get; set; }

    [RequiredValidation(nameof(PathType))]
    public string PathType { get; set; }

    [RequiredValidation(nameof(ColumnDelimiter))]
    public string ColumnDelimiter { get; set; }

    [NumericValidation(nameof(Length))]
    public string Length { get; set; }

    [SingleCharValidation(nameof(FieldQuote))]
    public string FieldQuote { get; set; }

    [RequiredValidation(nameof(RowDelimiter))]
    public string RowDelimiter { get; set; }

    [RequiredValidation(nameof(S3Bucket))]
    public string S3Bucket { get; set; }

    /// <summary>
    /// JsonIgnore keeps both keys out of System.Text.Json output, so neither key is written when
    /// the model is serialized; Clone still copies them.
    /// </summary>
    [RequiredValidation(nameof(AccessKey))]
    [JsonIgnore]
    public string AccessKey { get; set; }

    [RequiredValidation(nameof(SecretAccessKey))]
    [JsonIgnore]
    public string SecretAccessKey { get; set; }

    public override object Clone()
    {
        return new CsvAwsModel(Id, Name, Path, PathType, ColumnDelimiter, Length, FieldQuote, RowDelimiter, S3Bucket, AccessKey, SecretAccessKey, LastExecutionTime);
    }
}
