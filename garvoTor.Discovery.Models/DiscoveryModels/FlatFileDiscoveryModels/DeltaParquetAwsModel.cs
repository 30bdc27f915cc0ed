/*
 * Describes Delta Parquet data in an S3 bucket: a path, its path type, the bucket and an access
 * key pair, each marked with RequiredValidation. The Guid-only constructor sets every string to
 * empty, and Clone copies all values, both keys included, through the JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class DeltaParquetAwsModel : BaseDiscoveryModel
{
    /// <summary>
    /// Here filePathType comes before filePath, unlike CsvDirectoryModel and
    /// DeltaParquetFolderModel.
    /// </summary>
    [JsonConstructor]
    public DeltaParquetAwsModel(Guid id, string name, string filePathType, string filePath,
        string s3Bucket, string accessKey, string secretAccessKey, DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        FilePathType = filePathType;
        FilePath = filePath;
        S3Bucket = s3Bucket;
        AccessKey = accessKey;
        SecretAccessKey = secretAccessKey;
    }

    public DeltaParquetAwsModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(FilePathType))]
    public string FilePathType { get; set; }

    [RequiredValidation(nameof(FilePath))]
    public string FilePath { get; set; }

    [RequiredValidation(nameof(S3Bucket))]
    public string S3Bucket { get; set; }

    /// <summary>
    /// Both keys are JsonIgnore, so they are left out of System.Text.Json output; Clone still
    /// copies them.
    /// </summary>
    [RequiredValidation(nameof(AccessKey))]
    [JsonIgnore]
    public string AccessKey { get; set; }

    [RequiredValidation(nameof(SecretAccessKey))]
    [JsonIgnore]
    public string SecretAccessKey { get; set; }

    public override object Clone()
    {
        return new DeltaParquetAwsModel(Id, Name, FilePathType, FilePath, S3Bucket, AccessKey, SecretAccessKey, LastExecutionTime);
    }
}
