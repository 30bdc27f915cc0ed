namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// One file or folder found in a file storage listing.
/// </summary>
public sealed class IOEntry(IOPath path)
{
    public IOPath Path { get; } = path;

    public string Name => Path.Name;

    public long? Size { get; set; }

    public DateTimeOffset? CreatedTime { get; set; }

    public DateTimeOffset? LastModificationTime { get; set; }

    public override string ToString() => Path;

    public static implicit operator string(IOEntry? entry) => entry?.Path;
}
