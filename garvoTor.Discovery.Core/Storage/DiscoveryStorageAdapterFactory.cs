/*
 * Builds storage adapters. Every API adapter from one factory receives the same API client,
 * authentication cache and messenger, so all of them share one cached token.
 */
using garvoTor.Discovery.Core.Services;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.StorageAdapterModels;

namespace garvoTor.Discovery.Core.Storage;

public class DiscoveryStorageAdapterFactory : IDiscoveryStorageAdapterFactory
{
    private IGarvotorApiClient _apiClient;
    private IAuthenticationCacheService _authCacheService;
    private IMessenger _messenger;

    public DiscoveryStorageAdapterFactory(IGarvotorApiClient apiClient, IAuthenticationCacheService authCacheService, IMessenger messenger)
    {
        _apiClient = apiClient;
        _authCacheService = authCacheService;
        _messenger = messenger;
    }

    public IDiscoveryStorageAdapter CreateLocalStorageAdapter(string filePath)
    {
        // The local adapter gets only the messenger, so it writes through the default
        // FileSystemAdapter.
        return new LocalFileStorageAdapter(filePath, _messenger);
    }

    public ApiStorageAdapter CreateApiStorageAdapter(ApiStorageAdapterModel apiStorageAdapterModel)
    {
        return new ApiStorageAdapter(apiStorageAdapterModel, _apiClient, _authCacheService, _messenger);
    }
}
