/*
 * Gives one starting point, Files.Of, from which each kind of storage is made by an extension
 * method. Every method ignores the factory it extends and returns a new storage built only from
 * its own arguments.
 */
using Azure.Core;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// Entry point for creating file storages: Files.Of is the factory the storage methods extend.
/// </summary>
public static class Files
{
    public static IFileStorageFactory Of { get; } = new FileStorageFactory();

    public static IFileStorage LocalDisk(this IFileStorageFactory factory, string rootDir)
        => new LocalDiskFileStorage(rootDir);

    public static IFileStorage AmazonS3(this IFileStorageFactory factory, string accessKeyId, string secretAccessKey, string bucketName)
        => new AwsS3FileStorage(accessKeyId, secretAccessKey, bucketName);

    public static IFileStorage AzureDataLakeFileStorage(this IFileStorageFactory factory, string serviceUri, string accountName, string accountKey)
        => new AzureDataLakeFileStorage(serviceUri, accountName, accountKey);

    /// <summary>
    /// This overload signs in with a token credential and takes a workspace, where the other one
    /// takes an account name and key.
    /// </summary>
    public static IFileStorage AzureDataLakeFileStorage(this IFileStorageFactory factory, string serviceUri, TokenCredential credential, string workspace)
        => new AzureDataLakeFileStorage(serviceUri, credential, workspace);
}
