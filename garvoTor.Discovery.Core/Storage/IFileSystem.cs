namespace garvoTor.Discovery.Core.Storage;

/// <summary>
/// Interface for file system operations used for conflict detection and file management
/// </summary>
public interface IFileSystem
{
    /// <summary>
    /// Writes text content to a file
    /// </summary>
    /// <param name="path">File path</param>
    /// <param name="contents">Text content to write</param>
    void WriteAllText(string path, string contents);

    /// <summary>
    /// Checks if a file exists at the specified path
    /// </summary>
    /// <param name="path">File path to check</param>
    /// <returns>True if file exists</returns>
    bool FileExists(string path);

    /// <summary>
    /// Checks if a directory exists at the specified path
    /// </summary>
    /// <param name="path">Directory path to check</param>
    /// <returns>True if directory exists</returns>
    bool DirectoryExists(string path);

    /// <summary>
    /// Gets files in a directory
    /// </summary>
    /// <param name="path">Directory path</param>
    /// <returns>Array of file paths</returns>
    string[] GetFiles(string path);

    /// <summary>
    /// Reads all text from a file
    /// </summary>
    /// <param name="path">File path to read from</param>
    /// <returns>File contents as string</returns>
    string ReadAllText(string path);
}
