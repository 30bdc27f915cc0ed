/*
 * Describes a CSV source in Azure storage, with the same path and parsing settings as CsvAwsModel
 * plus a storage account name, container URL and access token. The Guid-only constructor gives
 * empty strings and a null LastExecutionTime. Clone passes every current value back through the
 * JSON constructor, producing an independent object with the same Id.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class CsvAzureModel : BaseDiscoveryModel
{
    /// <summary>
    /// These are verbatim literals, so each holds escape text, such as a backslash followed by n,
    /// not an actual line-break character.
    /// </summary>
    public static readonly string NewLine = @"\n";
    public static readonly string CarriageReturnNewLine = @"\r\n";
    public static readonly string CarriageReturn = @"\r";

    [JsonConstructor]
    public CsvAzureModel(Guid id, string name, string path, string pathType, string columnDelimiter, string length,
        string fieldQuote, string rowDelimiter, string azureStorageAccountName, string azureContainerUrl,
        string accessToken, DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        Path = path;
        PathType = pathType;
        ColumnDelimiter = columnDelimiter;
        Length = length;
        FieldQuote = fieldQuote;
        RowDelimiter = rowDelimiter;
        AzureStorageAccountName = azureStorageAccountName;
        AzureContainerUrl = azureContainerUrl;
        AccessToken = accessToken;
    }

    public CsvAzureModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, default) { }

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

    [RequiredValidation(nameof(AzureStorageAccountName))]
    public string AzureStorageAccountName { get; set; }

    [RequiredValidation(nameof(AzureContainerUrl))]
    public string AzureContainerUrl { get; set; }

    /// <summary>
    /// AccessToken is the only JsonIgnore property here, so the account name and container URL are
    /// still written when the model is serialized.
    /// </summary>
    [RequiredValidation(nameof(AccessToken))]
    [JsonIgnore]
    public string AccessToken { get; set; }

    public override object Clone()
    {
        // Arguments must follow the JSON constructor's parameter order; all of them are strings,
        // so swapping two would still compile and silently mix up the fields.
        return new CsvAzureModel(Id, Name, Path, PathType, ColumnDelimiter, Length, FieldQuote, RowDelimiter,
            AzureStorageAccountName, AzureContainerUrl, AccessToken, LastExecutionTime);
    }
}
