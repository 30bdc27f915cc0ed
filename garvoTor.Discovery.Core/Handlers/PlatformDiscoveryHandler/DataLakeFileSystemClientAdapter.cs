/*
 * Wraps an Azure Data Lake file system client behind IDataLakeFileSystemClient, so callers work
 * with IOPath values and DataLakePathItem records instead of SDK types. Each IOPath is passed
 * directly to the SDK's file or directory client lookups. Listing streams items as the SDK yields
 * them and copies only the name, directory flag and timestamps. The adapter is excluded from code
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Azure.Storage.Files.DataLake;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// Fields stay nullable because the SDK may leave the directory flag and times unset.
/// </summary>
internal sealed record DataLakePathItem(string Name, bool? IsDirectory, DateTimeOffset? CreatedOn,
    DateTimeOffset? LastModified);

[ExcludeFromCodeCoverage]
internal sealed class DataLakeFileSystemClientAdapter : IDataLakeFileSystemClient
{
    private DataLakeFileSystemClient _client;

    public DataLakeFileSystemClientAdapter(DataLakeFileSystemClient client)
    {
        _client = client;
    }

    public async Task<bool> FileExistsAsync(IOPath path, CancellationToken cancellationToken = default)
        => await _client.GetFileClient(path).ExistsAsync(cancellationToken);

    public async Task<bool> DirectoryExistsAsync(IOPath path, CancellationToken cancellationToken = default)
        => await _client.GetDirectoryClient(path).ExistsAsync(cancellationToken);

    /// <summary>
    /// EnumeratorCancellation lets a token supplied through WithCancellation reach the SDK listing
    /// as well.
    /// </summary>
    public async IAsyncEnumerable<DataLakePathItem> GetPathsAsync(IOPath path, bool recurse,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var current in _client.GetDirectoryClient(path).GetPathsAsync(recurse,
                           cancellationToken: cancellationToken))
        {
            yield return new DataLakePathItem(current.Name, current.IsDirectory, current.CreatedOn,
                current.LastModified);
        }
    }

    /// <summary>
    /// Reading starts at offset zero, so the stream covers the whole file.
    /// </summary>
    public Task<Stream> OpenReadAsync(IOPath path, CancellationToken cancellationToken = default)
        => _client.GetFileClient(path).OpenReadAsync(0, cancellationToken: cancellationToken);
}
