namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// Default implementation of IFileStorageFactory for creating platform-specific file storage instances.
/// </summary>
public sealed class FileStorageFactory : IFileStorageFactory
{
    /// <summary>
    /// Creates a local disk file storage instance rooted at the specified directory.
    /// </summary>
    /// <param name="rootDir">The root directory path for local file storage.</param>
    /// <returns>A <see cref="IFileStorage"/> instance for local disk operations.</returns>
    public IFileStorage CreateLocalDisk(string rootDir)
    {
        // This factory creates only local-disk storage; Data Lake storage is built through its own
        // constructors.
        return Files.LocalDisk(Files.Of, rootDir);
    }
}
