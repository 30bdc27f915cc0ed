using garvoTor.Discovery.Models.StorageAdapterModels;

namespace garvoTor.Discovery.Core.Services;

/// <summary>
/// Interface for garvotor API client
/// </summary>
public interface IGarvotorApiClient
{
    /// <summary>
    /// Authenticate against the API
    /// </summary>
    /// <param name="clientId">OAuth client ID</param>
    /// <param name="clientSecret">OAuth client secret</param>
    /// <returns>Token response if successful</returns>
    Task<TokenResponseModel> AuthenticateAsync(string clientId, string clientSecret);

    /// <summary>
    /// Get source systems with provided token
    /// </summary>
    /// <param name="bearerToken">Bearer token for authentication</param>
    /// <returns>List of source systems</returns>
    Task<List<SourceSystemInfo>> GetSourceSystemsAsync(string bearerToken);

    /// <summary>
    /// Upload a discovery file to the API
    /// </summary>
    /// <param name="bearerToken">Bearer token for authentication</param>
    /// <param name="sourceSystemName">Name of the source system</param>
    /// <param name="version">Version of the discovery file</param>
    /// <param name="description">Description for the upload</param>
    /// <param name="yamlContent">YAML content to upload</param>
    /// <param name="checkExisting">Whether to check for existing versions before uploading</param>
    /// <returns>True if upload was successful</returns>
    Task<bool> UploadDiscoveryFileAsync(string bearerToken, string sourceSystemName, string version, string description, string yamlContent, bool checkExisting = false);
}
