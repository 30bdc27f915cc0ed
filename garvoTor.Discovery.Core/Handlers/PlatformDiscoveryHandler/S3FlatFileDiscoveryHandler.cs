using Amazon.S3;
using Amazon.S3.Model;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler
{
    /// <summary>
    /// Discovery over one bucket, where folders are only key prefixes.
    /// </summary>
    public class S3FlatFileDiscoveryHandler : IFlatFileDiscoveryHandler
    {
        private readonly IAmazonS3 _s3Client;
        private readonly string _bucketName;

        public S3FlatFileDiscoveryHandler(string accessKey, string secretKey, string bucketName)
        {
            // The client always targets the eu-west-1 region, whatever the bucket's own region.
            AmazonS3Config config = new() { RegionEndpoint = Amazon.RegionEndpoint.EUWest1 };
            _s3Client = new AmazonS3Client(accessKey, secretKey, config);
            _bucketName = bucketName;
        }

        #region File / Directory Operations
        public Task<bool> BucketExistsAsync(string bucketName)
        {
            // Checks the bucket named by the argument, not the bucket this handler was built with.
            return Amazon.S3.Util.AmazonS3Util.DoesS3BucketExistV2Async(_s3Client, bucketName);
        }

        // When you see "slightly slow" it refers to browsing folder content with these methods (presumably through a API Gateway).
        public async Task<bool> DirectoryExistsAsync(string folderName)
        {
            // slightly slow
            if (!folderName.EndsWith('/')) folderName += "/";
            ListObjectsV2Request request = new() { BucketName = _bucketName, Prefix = folderName, MaxKeys = 1 };

            // Any object under "folderName/" counts, so "data" does not match "data2/x"; an empty
            // listing leaves S3Objects null.
            ListObjectsV2Response? response = await _s3Client.ListObjectsV2Async(request);
            return response.S3Objects?.Count > 0;
        }

        public async Task<bool> FileExistsAsync(string fileName)
        {
            try
            {
                GetObjectMetadataResponse? response = await _s3Client.GetObjectMetadataAsync(_bucketName, fileName);
                // A missing key comes back as a 404 exception rather than a response, so it is
                // caught below.
                return response.HttpStatusCode == HttpStatusCode.OK;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        public async Task<List<string>> GetDirectoriesAsync(string folderName, bool recursive)
        {
            // fast
            if (!folderName.EndsWith('/')) folderName += "/";

            // Common prefixes come one level at a time, so a recursive call lists each subfolder in
            // turn.
            ListObjectsV2Request request = new()
            {
                BucketName = _bucketName,
                Prefix = folderName,
                Delimiter = "/"
            };

            // The paginator reads every page; no common prefixes means no subfolders, and the
            // result is an empty list.
            List<string> entitiesNames = await _s3Client.Paginators.ListObjectsV2(request).CommonPrefixes.ToListAsync();
            if (recursive)
                foreach (string prefix in entitiesNames.ToList())
                    entitiesNames.AddRange((await GetDirectoriesAsync(prefix, true)).Select(name => prefix + name));
            for (int i = 0; i < entitiesNames.Count; i++)
            {
                // Turns "base/sub/" into "sub"; only the leading prefix is removed.
                entitiesNames[i] = entitiesNames[i][folderName.Length..].TrimEnd('/');
            }

            return entitiesNames;
        }

        public async Task<string> GetLatestFileAsync(string folderName, string mask)
        {
            // The paginator reads every page of at most 1000 keys, so no file is missed.
            ListObjectsV2Request request = new()
            {
                BucketName = _bucketName,
                Prefix = folderName
                // slightly slow because of 3k file limit
            };

            // get all paths that end with the mask. those should all be multi-file paths for each entity
            List<S3Object> allObjects = await _s3Client.Paginators.ListObjectsV2(request).S3Objects.ToListAsync();

            // A mask is a suffix match, for example ".parquet"; the newest key comes first.
            List<S3Object> objects = allObjects.Where(o => o.Key.EndsWith(mask)).OrderByDescending(o => o.LastModified).ToList();

            return objects.Count != 0 ? objects[0].Key : string.Empty;
        }

        public async Task<List<string>> GetAllFilesAsync(string folderName, string mask)
        {
            ListObjectsV2Request request = new() { BucketName = _bucketName, Prefix = folderName };

            // Every page of keys is read, and the order is newest first.
            return (await _s3Client.Paginators.ListObjectsV2(request).S3Objects.ToListAsync())
                  .Where(o => o.Key.EndsWith(mask)).OrderByDescending(o => o.LastModified)
                  .Select(o => o.Key).ToList();
        }

        public async Task<GetObjectResponse> GetFileAsync(string filePath)
        {
            return await _s3Client.GetObjectAsync(_bucketName, filePath);
        }

        public async Task<MemoryStream> LoadFileIntoMemoryStreamAsync(string filePath)
        {
            using GetObjectResponse response = await GetFileAsync(filePath);

            // The whole object is buffered so callers get a seekable stream.
            MemoryStream memoryStream = new();
            await response.ResponseStream.CopyToAsync(memoryStream);
            // Rewinds so readers start at the first byte rather than at the end.
            memoryStream.Position = 0;

            return memoryStream;
        }

        /// <summary>
        /// Checks if the given directory contains delta files. This assumes that if the directory exists,
        /// it has at least one subdirectory.
        /// </summary>
        /// <param name="folderName">Directory name (e.g. my_test_directory), without trailing slash.</param>
        /// <returns>true if parquet delta files exist in the directory. false otherwise.</returns>
        public async Task<bool> DirectoryContainsDeltaFilesAsync(string folderName)
        {
            // This only checks if a _delta_log directory exists within the provided directory.
            // No matter how many parquet files exist inside, a delta file check will fail, when a _delta_log directory doesn't exist.
            if (await DirectoryExistsAsync(folderName + "/_delta_log")) return true;

            // Function assumes that the directory has at least one subdirectory.
            // Sometimes (not rdp environments), this is not the case,
            // so this also checks for the _delta_log in each subdirectory.
            List<string> subDirectories = (await GetDirectoriesAsync(folderName, false));

            foreach (string subDirectory in subDirectories)
            {
                // folderName must have no trailing slash, otherwise the path gets a double slash
                // and never matches.
                if (await DirectoryExistsAsync(folderName + "/" + subDirectory + "/_delta_log")) return true;
            }

            return false;
        }
        #endregion
    }
}
