/*
 * Describes a Delta Parquet folder in Azure storage: path and path type plus service URI, account
 * name and account key, all marked RequiredValidation. The Guid-only constructor empties every
 * string and leaves LastExecutionTime null. Clone copies every value through the JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class DeltaParquetFolderAzureModel : BaseDiscoveryModel
{
    /// <summary>
    /// filePathType precedes filePath here, as in DeltaParquetAwsModel but not in
    /// DeltaParquetFolderModel.
    /// </summary>
    [JsonConstructor]
    public DeltaParquetFolderAzureModel(Guid id, string name, string filePathType, string filePath,
        string azureServiceUri, string azureStorageAccountName, string azureStorageAccountKey, DateTime? lastExecutionTime)
        : base(id, name, lastExecutionTime)
    {
        FilePathType = filePathType;
        FilePath = filePath;
        AzureServiceUri = azureServiceUri;
        AzureStorageAccountName = azureStorageAccountName;
        AzureStorageAccountKey = azureStorageAccountKey;
    }

    public DeltaParquetFolderAzureModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(FilePathType))]
    public string FilePathType { get; set; }

    [RequiredValidation(nameof(FilePath))]
    public string FilePath { get; set; }

    [RequiredValidation(nameof(AzureServiceUri))]
    public string AzureServiceUri { get; set; }

    [RequiredValidation(nameof(AzureStorageAccountName))]
    public string AzureStorageAccountName { get; set; }

    /// <summary>
    /// Only the account key is JsonIgnore; the service URI and account name are still written when
    /// the model is serialized.
    /// </summary>
    [RequiredValidation(nameof(AzureStorageAccountKey))]
    [JsonIgnore]
    public string AzureStorageAccountKey { get; set; }

    public override object Clone()
    {
        return new DeltaParquetFolderAzureModel(Id, Name, FilePathType, FilePath,
            AzureServiceUri, AzureStorageAccountName, AzureStorageAccountKey, LastExecutionTime);
    }
}
