/*
 * Storage-neutral asynchronous queries: whether a folder or file exists, subfolder listing, and
 * the latest file for a mask.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace garvoTor.Discovery.Core.Handlers
{
    public interface IFlatFileDiscoveryHandler
    {
        Task<bool> DirectoryExistsAsync(string folderName);
        Task<bool> FileExistsAsync(string fileName);
        Task<List<string>> GetDirectoriesAsync(string folderName, bool recursive);
        Task<string> GetLatestFileAsync(string folderName, string mask);
    }
}
