using System.Runtime.CompilerServices;
using System.Text;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// Abstrakte Dateioperationen unabhängig vom Backend (LocalDisk, AzureDataLake, etc.)
/// </summary>
public interface IFileStorage : IDisposable
{
    /// <summary>
    /// Paths are IOPath values so one contract serves local disk and Data Lake storage alike.
    /// </summary>
    Task<bool> FileExists(IOPath path, CancellationToken cancellationToken = default);
    Task<bool> DirectoryExists(IOPath path, CancellationToken cancellationToken = default);

    /// <summary>
    /// Listet Dateien
    /// </summary>
    Task<List<IOEntry>> ListFiles(
        IOPath? path = null,
        string fileNameMask = "*",
        bool recursive = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// When path is null the listing starts at the storage root; recursive also descends into
    /// subdirectories.
    /// </summary>
    Task<List<IOEntry>> ListDirectories(
        IOPath? path = null,
        bool recursive = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller owns the returned stream and must dispose it.
    /// </summary>
    Task<Stream> OpenRead(IOPath path, CancellationToken cancellationToken = default);

    /// <summary>
    /// When encoding is null the implementation chooses the text encoding.
    /// </summary>
    Task<string> ReadText(IOPath path, Encoding? encoding = null, CancellationToken cancellationToken = default);
}

/// <summary>
/// Fabrik für Storage-Implementierungen
/// </summary>
public interface IFileStorageFactory
{
    /// <summary>
    /// rootDir is the base directory that IOPath values resolve against.
    /// </summary>
    IFileStorage CreateLocalDisk(string rootDir);
}

// --- Low level abstraction für einen Data Lake File System Client. ---
internal interface IDataLakeFileSystemClient
{
    /// <summary>
    /// Internal seam over the Data Lake client so Data Lake storage can run without a live account.
    /// </summary>
    Task<bool> FileExistsAsync(IOPath path, CancellationToken cancellationToken = default);
    Task<bool> DirectoryExistsAsync(IOPath path, CancellationToken cancellationToken = default);

    /// <summary>
    /// Items stream lazily; cancellation stops the enumeration between pages.
    /// </summary>
    IAsyncEnumerable<DataLakePathItem> GetPathsAsync(
        IOPath path,
        bool recurse,
        CancellationToken cancellationToken = default);

    Task<Stream> OpenReadAsync(IOPath path, CancellationToken cancellationToken = default);
}
