using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// Abstract base class for file storage implementations.
/// Provides core file system operations that can be implemented for different storage backends.
/// </summary>
/// <remarks>
/// <para>
/// This class defines a unified interface for file system operations across different storage providers
/// such as local disk, Azure Data Lake, AWS S3, etc. All paths should be relative to the storage root,
/// as fully qualified paths would compromise abstraction across storage backends.
/// </para>
/// <para>
/// Derived classes must implement the abstract methods for their specific storage backend while
/// inheriting common functionality like text reading and existence checks.
/// </para>
/// </remarks>
internal abstract class BaseFileStorage : IFileStorage
{
    #region Abstract Class

    /// <inheritdoc />
    public abstract Task<List<IOEntry>> ListFiles(IOPath path = null, string fileNameMask = "*",
        bool recurse = false, CancellationToken cancellationToken = default);

    /// <inheritdoc />
    public abstract Task<List<IOEntry>> ListDirectories(IOPath path = null, bool recurse = false, CancellationToken cancellationToken = default);

    /// <inheritdoc />
    public abstract Task<Stream> OpenRead(IOPath path, CancellationToken cancellationToken = default);

    /// <inheritdoc />
    public abstract Task<bool> DirectoryExists(IOPath path, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the content of a text file from the storage backend.
    /// Default implementation uses OpenRead; derived classes may override for optimized implementations.
    /// </summary>
    /// <param name="path">The path of the file to read, relative to the storage root</param>
    /// <param name="encoding">The text encoding to use for reading</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests</param>
    /// <returns>A task that resolves to the file content as a string</returns>
    /// <exception cref="ArgumentNullException">Thrown when path is null</exception>
    /// <exception cref="ArgumentException">Thrown when path is not a file</exception>
    public virtual async Task<string> ReadText(IOPath path, Encoding encoding = null,
        CancellationToken cancellationToken = default)
    {
        // Checked before IsFile so that a null path raises ArgumentNullException rather than a
        // NullReferenceException.
        ArgumentNullException.ThrowIfNull(path);

        // Directory paths are rejected here, before any call reaches the storage backend.
        if (!path.IsFile)
        {
            throw new ArgumentException("path needs to be a file", nameof(path));
        }

        // A null stream is the same signal FileExists treats as a missing file, and it comes back
        // as a null result rather than an exception.
        var stream = await OpenRead(path, cancellationToken).ConfigureAwait(false);
        if (stream is null)
        {
            return null;
        }

        // The whole content is buffered and decoded in one call, so a multi-byte character can't
        // be split across reads. Memory use grows with file size.
        var memoryStream = new MemoryStream();
        // The backend stream is disposed once copied; only the buffer is read after this.
        using (stream)
        {
            await stream.CopyToAsync(memoryStream, cancellationToken).ConfigureAwait(false);
        }

        // A null encoding falls back to UTF-8.
        return (encoding ?? Encoding.UTF8).GetString(memoryStream.ToArray());
    }

    /// <summary>
    /// Reads a JSON file and deserializes its content.
    /// Default implementation uses ReadText and JsonSerializer; may be overridden for more efficient implementations.
    /// </summary>
    /// <typeparam name="T">The type to deserialize the JSON content into</typeparam>
    /// <param name="path">The path of the JSON file to read, relative to the storage root</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests</param>
    /// <returns>A task that resolves to the deserialized object of type T</returns>
    /// <exception cref="ArgumentNullException">Thrown when path is null</exception>
    /// <exception cref="ArgumentException">Thrown when path is not a file</exception>
    /// <exception cref="JsonException">Thrown when JSON deserialization fails</exception>
    public async Task<T> ReadAsJson<T>(IOPath path, CancellationToken cancellationToken = default)
    {
        // Checked here as well because ReadText is virtual and an override may not validate the
        // path.
        ArgumentNullException.ThrowIfNull(path);

        // No encoding is passed, so ReadText's default (UTF-8 in the base class) applies.
        string content = await ReadText(path, cancellationToken: cancellationToken);
        // A missing file yields default(T), which is null for reference types. Empty text passed
        // to the deserializer throws JsonException.
        return content is null ? default : JsonSerializer.Deserialize<T>(content);
    }

    /// <summary>
    /// Checks if a file exists at the specified path.
    /// Default implementation uses OpenRead.
    /// </summary>
    /// <param name="path">The path of the file to check, relative to the storage root</param>
    /// <param name="cancellationToken">Token to observe for cancellation requests</param>
    /// <returns>A task that resolves to true if the file exists, false otherwise</returns>
    public virtual async Task<bool> FileExists(IOPath path, CancellationToken cancellationToken = default)
    {
        using Stream stream = await OpenRead(path, cancellationToken);
        // Existence is decided by opening the file, so the cost is a full open. The using
        // statement disposes whatever was opened.
        return stream is not null;
    }
    #endregion

    #region IDisposable Implementation

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        // This stops a finalizer in a derived class from running again after explicit disposal.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by the BaseFileStorage and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
    }
    #endregion
}
