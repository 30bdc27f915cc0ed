/*
 * Uploads a discovery file to the API. It first takes the token from the shared cache, or
 * authenticates with the model's client credentials and caches the new token. It then turns an
 * XDiscoveryFileSchemaV0 into YAML and sends it with the model's metadata. Any failure is logged
 * through the messenger and returned as false, never thrown. The token is fetched before the
 * schema type is checked, so an unsupported schema can still cause an authentication call.
 */
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.DiscoveryFileSchemas;
using garvoTor.Discovery.Models.StorageAdapterModels;

namespace garvoTor.Discovery.Core.Storage;

/// <summary>
/// Storage adapter that uploads discovery files to the garvotor API.
/// Implements IDiscoveryStorageAdapter for API storage operations.
/// </summary>
public class ApiStorageAdapter(
    ApiStorageAdapterModel apiStorageAdapterModel,
    IGarvotorApiClient apiClient,
    IAuthenticationCacheService authCacheService,
    IMessenger messenger) : IDiscoveryStorageAdapter
{
    private ApiStorageAdapterModel _apiStorageAdapterModel = apiStorageAdapterModel;
    private IGarvotorApiClient _apiClient = apiClient;
    private IAuthenticationCacheService _authCacheService = authCacheService;
    private IMessenger _messenger = messenger;

    public async Task<bool> SaveDiscoveryFileAsync(IDiscoveryFileSchema discoveryFileSchema)
    {
        try
        {
            // Check cache first, then request new token if needed
            var bearerToken = _authCacheService.GetCachedToken();

            if (string.IsNullOrEmpty(bearerToken))
            {
                _messenger.Send(new LogMessageInformation("No cached token available, authenticating..."));

                // Authenticate and get bearer token
                var tokenResponse = await _apiClient.AuthenticateAsync(
                    _apiStorageAdapterModel.ClientId,
                    _apiStorageAdapterModel.ClientSecret);

                // With no usable access token nothing is cached, so the next save tries to
                // authenticate again.
                if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.AccessToken))
                {
                    _messenger.Send(new LogMessageError("Failed to retrieve bearer token"));
                    return false;
                }

                bearerToken = tokenResponse.AccessToken;
                // Adapters built on the same cache instance reuse this token until 60 seconds
                // before ExpiresIn runs out.
                _authCacheService.CacheToken(bearerToken, tokenResponse.ExpiresIn);
            }
            else
            {
                _messenger.Send(new LogMessageInformation("Using cached authentication token"));
            }

            // Get YAML from discovery file schema
            if (discoveryFileSchema is not XDiscoveryFileSchemaV0 xSchema)
            {
                _messenger.Send(new LogMessageError("Invalid discovery file schema"));
                return false;
            }

            // The upload call's own bool result, with CheckExisting passed through, becomes this
            // method's result.
            var yamlContent = xSchema.Discovery.ToYaml();

            // Upload discovery file
            return await _apiClient.UploadDiscoveryFileAsync(
                bearerToken,
                _apiStorageAdapterModel.SourceSystemName,
                _apiStorageAdapterModel.Version,
                _apiStorageAdapterModel.Description,
                yamlContent,
                _apiStorageAdapterModel.CheckExisting);
        }
        catch (Exception ex)
        {
            // Catches failures from authentication, YAML conversion and upload alike.
            _messenger.Send(new LogMessageError($"Error during API upload: {ex.Message}", ex));
            return false;
        }
    }
}
