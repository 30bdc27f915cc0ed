/*
 * Implements IFileSystem by forwarding each call straight to the static File and Directory
 * methods.
 */
namespace garvoTor.Discovery.Core.Storage;

public class FileSystemAdapter : IFileSystem
{
    public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    public bool FileExists(string path) => File.Exists(path);
    public bool DirectoryExists(string path) => Directory.Exists(path);
    public string[] GetFiles(string path) => Directory.GetFiles(path);
    public string ReadAllText(string path) => File.ReadAllText(path);
}
