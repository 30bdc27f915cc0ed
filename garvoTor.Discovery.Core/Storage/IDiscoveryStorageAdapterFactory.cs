/*
 * Creates storage adapters: a local one typed by interface, an API one returned as its concrete
 * class.
 */
using garvoTor.Discovery.Models.StorageAdapterModels;

namespace garvoTor.Discovery.Core.Storage;

public interface IDiscoveryStorageAdapterFactory
{
    IDiscoveryStorageAdapter CreateLocalStorageAdapter(string filePath);
    ApiStorageAdapter CreateApiStorageAdapter(ApiStorageAdapterModel apiStorageAdapterModel);
}
