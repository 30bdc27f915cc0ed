using Azure.Storage;
using Azure.Storage.Files.DataLake;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Azure.Storage.Files.DataLake.Models;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler
{
    /// <summary>
    /// Looks up paths in one Data Lake file system through a shared-key account credential.
    /// </summary>
    public class AzureFlatFileDiscoveryHandler : IFlatFileDiscoveryHandler
    {
        private readonly DataLakeFileSystemClient _fileSystemClient;

        public AzureFlatFileDiscoveryHandler(string serviceUri, string storageAccountName, string storageAccountKey)
        {
            StorageSharedKeyCredential sharedKeyCredential = new(storageAccountName, storageAccountKey);
            DataLakeServiceClient client = new(new Uri(serviceUri), sharedKeyCredential);
            // An empty name picks the file system, so every folder or file name passed in is a
            // path inside it.
            _fileSystemClient = client.GetFileSystemClient(string.Empty);
        }

        #region Directory / File Operations
        public bool DirectoryExists(string folderName)
        {
            return _fileSystemClient.GetDirectoryClient(folderName).Exists().Value;
        }

        public async Task<bool> DirectoryExistsAsync(string folderName)
        {
            return (await _fileSystemClient.GetDirectoryClient(folderName).ExistsAsync()).Value;
        }

        public async Task<bool> FileExistsAsync(string fileName)
        {
            return (await _fileSystemClient.GetFileClient(fileName).ExistsAsync()).Value;
        }

        public async Task<List<string>> GetDirectoriesAsync(string folderName, bool recursive)
        {
            // Keeps folders only and strips the leading "folderName/" so names come back relative; a
            // folder name with a trailing slash would leave the prefix in place.
            return await _fileSystemClient.GetDirectoryClient(folderName).GetPathsAsync(recursive)
                .Where(x => x.IsDirectory == true)
                .Select(x => x.Name.StartsWith(folderName + "/") ? x.Name[(folderName.Length + 1)..] : x.Name).ToListAsync();
        }

        public async Task<string> GetLatestFileAsync(string folderName, string mask)
        {
            // Lists recursively and matches the mask only as a name suffix, so ".parquet" also
            // matches files in nested subfolders.
            List<PathItem> files = await _fileSystemClient.GetDirectoryClient(folderName)
                .GetPathsAsync(true).Where(item => item.IsDirectory != true && item.Name.EndsWith(mask)).ToListAsync();

            // An empty string, not null, means no file matched.
            if (files.Count != 0)
                return files.OrderByDescending(y => y.LastModified).Select(x => x.Name).First();
            else
                return string.Empty;
        }

        public List<string> GetAllFile(string folderName, string mask)
        {
            List<PathItem> files = _fileSystemClient.GetDirectoryClient(folderName)
                .GetPaths(true).Where(item => item.IsDirectory != true && item.Name.EndsWith(mask)).ToList();

            // Results are newest first by last-modified time; an empty match gives an empty list,
            // never null.
            return files.Count == 0
                ? new()
                : files.OrderByDescending(y => y.LastModified).Select(x => x.Name).ToList();
        }

        public async Task<List<string>> GetAllFileAsync(string folderName, string mask)
        {
            List<PathItem> files = await _fileSystemClient.GetDirectoryClient(folderName)
                .GetPathsAsync(true).Where(item => item.IsDirectory != true && item.Name.EndsWith(mask)).ToListAsync();
            return files.Count == 0
                ? new()
                : files.OrderByDescending(y => y.LastModified).Select(x => x.Name).ToList();
        }

        public DataLakeFileClient GetFileClient(string filePath)
        {
            return _fileSystemClient.GetFileClient(filePath);
        }

        /// <summary>
        /// Checks if the given directory contains delta files. This assumes that if the directory exists,
        /// it has at least one subdirectory.
        /// </summary>
        /// <param name="folderName">Directory name (e.g. my_test_directory), without trailing slash.</param>
        /// <returns>true if parquet delta files exist in the directory. false otherwise.</returns>
        public async Task<bool> DirectoryContainsDeltaFilesAsync(string folderName)
        {
            // Trimming first keeps the joined paths below free of a double slash.
            folderName = folderName.TrimEnd('/');

            // This only checks if a _delta_log directory exists within the provided folder.
            // No matter how many parquet files exist inside, a delta file check will fail, when a _delta_log directory doesn't exist.
            if (await DirectoryExistsAsync(folderName + "/_delta_log")) return true;

            // Function assumes that the folder has at least one subdirectory.
            // Sometimes (not rdp environments), this is not the case,
            // so this also checks for the _delta_log in each subdirectory.
            List<string> subDirectories = await GetDirectoriesAsync(folderName, false);

            foreach (string subDirectory in subDirectories)
            {
                // Subdirectory names are relative to folderName, so the full path is rebuilt here;
                // the loop stops at the first hit.
                if (await DirectoryExistsAsync(folderName + "/" + subDirectory + "/_delta_log")) return true;
            }

            return false;
        }
        #endregion
    }
}
