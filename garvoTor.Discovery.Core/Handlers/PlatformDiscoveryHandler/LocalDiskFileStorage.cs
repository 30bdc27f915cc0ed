namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// File storage on the local disk. The root is used where no path is given; other paths resolve as
/// the operating system does, so absolute paths stay as they are. Listed entries carry absolute
/// paths, folders ending in "/".
/// </summary>
internal class LocalDiskFileStorage(string rootDir) : BaseFileStorage
{
    private readonly string _rootDir = Path.GetFullPath(rootDir);

    private string Resolve(IOPath? path) => IOPath.IsRoot(path) ? _rootDir : Path.GetFullPath(path);

    public override Task<List<IOEntry>> ListFiles(IOPath path = null, string fileNameMask = "*",
        bool recurse = false, CancellationToken cancellationToken = default)
    {
        var files = new DirectoryInfo(Resolve(path))
            .EnumerateFiles(fileNameMask, recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Select(file => new IOEntry(new IOPath(file.FullName))
            {
                Size = file.Length,
                CreatedTime = file.CreationTimeUtc,
                LastModificationTime = file.LastWriteTimeUtc
            });
        return Task.FromResult(files.ToList());
    }

    public override Task<List<IOEntry>> ListDirectories(IOPath path = null, bool recurse = false, CancellationToken cancellationToken = default)
    {
        var directories = new DirectoryInfo(Resolve(path))
            .EnumerateDirectories("*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Select(directory => new IOEntry(new IOPath(directory.FullName, IOPath.PathSeparatorString))
            {
                CreatedTime = directory.CreationTimeUtc,
                LastModificationTime = directory.LastWriteTimeUtc
            });
        return Task.FromResult(directories.ToList());
    }

    /// <summary>
    /// A missing file gives null, which FileExists reads as absent.
    /// </summary>
    public override Task<Stream> OpenRead(IOPath path, CancellationToken cancellationToken = default)
    {
        var fullPath = Resolve(path);
        return Task.FromResult<Stream>(File.Exists(fullPath) ? File.OpenRead(fullPath) : null);
    }

    public override Task<bool> DirectoryExists(IOPath path, CancellationToken cancellationToken = default)
        => Task.FromResult(Directory.Exists(Resolve(path)));
}
