namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

/// <summary>
/// A path inside a file storage, its parts joined with "/". A folder path ends in "/"; any other
/// path is a file.
/// </summary>
public sealed class IOPath
{
    public const char PathSeparator = '/';
    public static readonly string PathSeparatorString = "/";

    private readonly string _path;

    public IOPath(params string[] parts)
    {
        var joined = string.Join(PathSeparator, parts.Where(p => !string.IsNullOrEmpty(p))).Replace('\\', PathSeparator);
        while (joined.Contains("//"))
        {
            joined = joined.Replace("//", PathSeparatorString);
        }
        _path = joined;
    }

    public bool IsFile => _path.Length > 0 && !_path.EndsWith(PathSeparator);

    /// <summary>
    /// The last part; a folder's name keeps its trailing "/".
    /// </summary>
    public string Name
    {
        get
        {
            var trimmed = _path.TrimEnd(PathSeparator);
            var name = trimmed[(trimmed.LastIndexOf(PathSeparator) + 1)..];
            return IsFile ? name : name + PathSeparatorString;
        }
    }

    /// <summary>
    /// The folder holding this path, with its trailing "/".
    /// </summary>
    public IOPath Parent
    {
        get
        {
            var trimmed = _path.TrimEnd(PathSeparator);
            return new IOPath(trimmed[..(trimmed.LastIndexOf(PathSeparator) + 1)]);
        }
    }

    /// <summary>
    /// The path with no leading slash.
    /// </summary>
    public string NLS => _path.TrimStart(PathSeparator);

    /// <summary>
    /// The path with no leading slash and a trailing one.
    /// </summary>
    public string NLWTS => NLS.Length == 0 || NLS.EndsWith(PathSeparator) ? NLS : NLS + PathSeparatorString;

    public static bool IsRoot(IOPath? path) => path is null || path.NLS.Length == 0;

    public IOPath Combine(params string[] parts) => new([_path, .. parts]);

    public override string ToString() => _path;

    public static implicit operator string(IOPath? path) => path?._path;

    public static implicit operator IOPath(string? path) => path is null ? null : new IOPath(path);
}
