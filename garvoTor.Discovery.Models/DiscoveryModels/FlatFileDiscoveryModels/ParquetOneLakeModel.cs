/*
 * Holds the settings of one Parquet discovery configuration: a workspace, an authentication type
 * with service-principal details, and a file path with its kind. The JSON constructor sets every
 * value. The id-only constructor fills each text with an empty string and leaves the last run time
 * unset. Clone passes every value, the secret included, to a new instance.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

public class ParquetOneLakeModel : BaseDiscoveryModel
{
    /// <summary>
    /// Fixed labels for the two authentication choices; AuthenticationType is a plain string, so
    /// nothing in this class holds it to one of them.
    /// </summary>
    public static readonly string DefaultAzureCredentialAuthentication = "Default Azure Credential";
    public static readonly string ServicePrincipalAuthentication = "Service Principal";

    [JsonConstructor]
    public ParquetOneLakeModel(Guid id, string name, string workspace, string authenticationType, string tenantId,
        string servicePrincipalClientId, string servicePrincipalClientSecret, string filePathType, string filePath,
        DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        Workspace = workspace;
        AuthenticationType = authenticationType;
        TenantId = tenantId;
        ServicePrincipalClientId = servicePrincipalClientId;
        ServicePrincipalClientSecret = servicePrincipalClientSecret;
        FilePathType = filePathType;
        FilePath = filePath;
    }

    public ParquetOneLakeModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(Workspace))]
    public string Workspace { get; set; }

    [RequiredValidation(nameof(AuthenticationType))]
    public string AuthenticationType { get; set; }

    public string TenantId { get; set; }

    public string ServicePrincipalClientId { get; set; }

    /// <summary>
    /// Left out of JSON both ways, so a model read back from JSON gets null here through its
    /// constructor parameter, while Clone still carries the in-memory value.
    /// </summary>
    [JsonIgnore]
    public string ServicePrincipalClientSecret { get; set; }

    [RequiredValidation(nameof(FilePathType))]
    public string FilePathType { get; set; }

    [RequiredValidation(nameof(FilePath))]
    public string FilePath { get; set; }

    public override object Clone()
    {
        return new ParquetOneLakeModel(Id, Name, Workspace, AuthenticationType, TenantId, ServicePrincipalClientId,
            ServicePrincipalClientSecret, FilePathType, FilePath, LastExecutionTime);
    }
}
