using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// Azure Data Lake Storage implementation of <see cref="BaseFileStorage"/>.
/// </summary>
/// <remarks>
/// <para>
/// This class provides file storage operations for Azure Data Lake Storage accounts.
/// All operations are scoped to a specific file system (container) within the storage account.
/// </para>
/// <para>
/// The implementation wraps the Azure.Storage.Files.DataLake SDK to provide
/// unified file system operations that work consistently across local and cloud storage providers.
/// Authentication uses either StorageSharedKeyCredential with the account name and key, or a TokenCredential.
/// </para>
/// <para>
/// Paths in Azure Data Lake Storage are always relative to the file system root.
/// </para>
/// </remarks>
internal class AzureDataLakeFileStorage : BaseFileStorage
{
    /// <summary>
    /// The Data Lake file system client used for all storage operations.
    /// </summary>
    private readonly IDataLakeFileSystemClient _fileSystemClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureDataLakeFileStorage"/> class.
    /// </summary>
    /// <param name="serviceUri">The Azure Data Lake service endpoint URI (e.g., "https://account.dfs.core.windows.net/").</param>
    /// <param name="storageAccountName">The name of the Azure storage account.</param>
    /// <param name="storageAccountKey">The account key for authentication.</param>
    public AzureDataLakeFileStorage(string serviceUri, string storageAccountName, string storageAccountKey)
    {
        var credential = new StorageSharedKeyCredential(storageAccountName, storageAccountKey);
        // new Uri throws UriFormatException on a malformed or relative service address.
        var client = new DataLakeServiceClient(new Uri(serviceUri), credential);
        _fileSystemClient = new DataLakeFileSystemClientAdapter(client.GetFileSystemClient(string.Empty));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureDataLakeFileStorage"/> class
    /// using Azure Entra ID (TokenCredential) authentication.
    /// </summary>
    /// <param name="serviceUri">The Azure Data Lake service endpoint URI (e.g., "https://account.dfs.core.windows.net/").</param>
    /// <param name="credential">The Azure Entra ID credential (e.g., ClientSecretCredential). Its token is automatically refreshed before expiry.</param>
    /// <param name="workspaceId">The workspace / file-system (container) ID to scope all operations to.</param>
    public AzureDataLakeFileStorage(string serviceUri, TokenCredential credential, string workspaceId)
    {
        var client = new DataLakeServiceClient(new Uri(serviceUri), credential);
        // A null workspaceId becomes an empty file-system name, so the SDK is never handed null.
        _fileSystemClient = new DataLakeFileSystemClientAdapter(client.GetFileSystemClient(workspaceId ?? string.Empty));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureDataLakeFileStorage"/> class with an explicit client adapter.
    /// </summary>
    internal AzureDataLakeFileStorage(IDataLakeFileSystemClient fileSystemClient)
    {
        // Stored as given; every storage operation goes through this adapter.
        _fileSystemClient = fileSystemClient;
    }

    /// <inheritdoc />
    public override async Task<bool> FileExists(IOPath path, CancellationToken cancellationToken = default)
    {
        // Only BlobNotFound maps to false; any other service error propagates to the caller.
        try
        {
            return await _fileSystemClient.FileExistsAsync(path, cancellationToken);
        }
        catch (RequestFailedException ex) when (ex.ErrorCode == BlobErrorCode.BlobNotFound)
        {
            return false;
        }
    }

    /// <inheritdoc />
    public override async Task<bool> DirectoryExists(IOPath path, CancellationToken cancellationToken = default)
    {
        // Only BlobNotFound maps to false; any other service error propagates to the caller.
        try
        {
            return await _fileSystemClient.DirectoryExistsAsync(path, cancellationToken);
        }
        catch (RequestFailedException ex) when (ex.ErrorCode == BlobErrorCode.BlobNotFound)
        {
            return false;
        }
    }

    /// <inheritdoc />
    public override async Task<List<IOEntry>> ListDirectories(IOPath path = null, bool recurse = false, CancellationToken cancellationToken = default)
    {
        // IsDirectory is a nullable bool. "== true" drops entries for which the service gave no
        // flag.
        return await _fileSystemClient
            .GetPathsAsync(path, recurse, cancellationToken)
            .Where(p => p.IsDirectory == true)
            .Select(item => ToIOEntry(item, true))
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public override async Task<List<IOEntry>> ListFiles(IOPath path = null, string fileNameMask = "*", bool recurse = false, CancellationToken cancellationToken = default)
    {
        var pathsAsync = _fileSystemClient.GetPathsAsync(path, recurse, cancellationToken);

        // An exact "*" skips per-item mask matching.
        if (fileNameMask == "*")
        {
            // Files need an explicit false flag; entries without a flag are excluded, as they are
            // for directories.
            return await pathsAsync
                .Where(p => p.IsDirectory.HasValue && !p.IsDirectory.Value)
                .Select(item => ToIOEntry(item, true))
                .ToListAsync(cancellationToken);
        }

        // The mask is tested against item.Name, which is the path from the file-system root, and
        // "*" also matches separators. So "*.json" matches at any depth. Matching is
        // case-insensitive by default.
        return await pathsAsync
            .Where(item => item.IsDirectory.HasValue && !item.IsDirectory.Value && FileSystemName.MatchesSimpleExpression(fileNameMask, item.Name))
            .Select(item => ToIOEntry(item, true))
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    /// <remarks>This implementation wraps the SDK stream in a MemoryStream because Azure's SDK streams can be non-seekable.</remarks>
    public override async Task<Stream> OpenRead(IOPath path, CancellationToken cancellationToken = default)
    {
        // Checked before any call to the service.
        ArgumentNullException.ThrowIfNull(path);

        // The SDK stream is disposed when this method returns, so the returned stream must not
        // depend on it.
        await using var inputStream = await _fileSystemClient.OpenReadAsync(path, cancellationToken);

        var memoryStream = new MemoryStream();
        // The whole file is held in memory, which gives callers a seekable stream.
        await inputStream.CopyToAsync(memoryStream, cancellationToken);
        // Rewinding is required. After the copy the position sits at the end, and callers would
        // read nothing.
        memoryStream.Position = 0;

        return memoryStream;
    }

    /// <summary>
    /// Converts an Azure Data Lake path item to an <see cref="IOEntry"/>.
    /// </summary>
    /// <param name="item">The Azure path item to convert.</param>
    /// <param name="addAttributes">
    /// Whether to populate <see cref="IOEntry"/> time attributes.
    /// When <c>false</c>, <see cref="IOEntry.CreatedTime"/> and <see cref="IOEntry.LastModificationTime"/> are <c>null</c>.
    /// </param>
    /// <returns>An <see cref="IOEntry"/> with the path from <c>item.Name</c>.</returns>
    private static IOEntry ToIOEntry(DataLakePathItem item, bool addAttributes)
    {
        string entryName = item.Name;

        // Ensure directories end with a separator if IsDirectory flag is set
        if (item.IsDirectory is not null && item.IsDirectory.Value)
        {
            // A trailing separator marks directories. For example, "data/raw" becomes "data/raw"
            // followed by IOPath.PathSeparatorString.
            entryName += IOPath.PathSeparatorString;
        }

        var ioEntry = new IOEntry(entryName);

        // Both listing methods here pass true.
        if (addAttributes)
        {
            ioEntry.CreatedTime = item.CreatedOn;
            ioEntry.LastModificationTime = item.LastModified;
        }

        return ioEntry;
    }
}
