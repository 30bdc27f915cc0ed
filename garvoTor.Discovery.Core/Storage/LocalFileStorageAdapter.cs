/*
 * Writes the YAML form of an XDiscoveryFileSchemaV0 to FileName through an IFileSystem and reports
 * the result via the messenger. The work runs synchronously, so the returned tasks are already
 * complete.
 */
using garvoTor.Discovery.Models.DiscoveryFileSchemas;
using System.IO;
using garvoTor.Discovery.Messaging;

namespace garvoTor.Discovery.Core.Storage;

public class LocalFileStorageAdapter : IDiscoveryStorageAdapter
{
    /// <summary>
    /// Name of the file to save the discovery file to.
    /// </summary>
    public string FileName { get; set; } = null!;

    private IMessenger _messenger;
    private readonly IFileSystem _fileSystem;

    public LocalFileStorageAdapter(string fileName, IMessenger messenger, IFileSystem? fileSystem = null)
    {
        _messenger = messenger;
        // Passing no file system means the real disk is used.
        _fileSystem = fileSystem ?? new FileSystemAdapter();
        FileName = fileName;
    }

    public Task<bool> SaveDiscoveryFileAsync(IDiscoveryFileSchema discoveryFileSchema)
    {
        // A null or empty name fails before any disk access.
        if (string.IsNullOrEmpty(FileName))
        {
            _messenger.Send(new LogMessageError("File name is not set."));
            return Task.FromResult(false);
        }

        try
        {
            // The suffix is written back into FileName, so "out" becomes "out.yaml" and later
            // saves leave it unchanged. The check is case-sensitive, so "out.YAML" becomes
            // "out.YAML.yaml".
            if (!FileName.EndsWith(".yaml"))
                FileName += ".yaml";

            if (discoveryFileSchema is XDiscoveryFileSchemaV0 xSchema)
            {
                _fileSystem.WriteAllText(FileName, xSchema.Discovery.ToYaml());
                _messenger.Send(new LogMessageInformation($"Discovery file successfully created at {FileName}"));
                return Task.FromResult(true);
            }

            // Any other schema type returns false without logging anything.
            return Task.FromResult(false);
        }
        catch (Exception ex)
        {
            // Write errors from the file system are logged and returned as false.
            _messenger.Send(new LogMessageError($"Error saving file to local disk: {ex.Message}", ex));
            return Task.FromResult(false);
        }
    }
}
