/*
 * Lists folders and files in an S3 bucket and reads objects from it, carrying out the
 * BaseFileStorage operations with the S3 ListObjectsV2 and GetObject calls. Each listing pages
 * through results with continuation tokens until a response is no longer truncated. A "/"
 * delimiter makes S3 group keys into common prefixes, which stand for folders here. A null or root
 * path becomes no prefix, so the whole bucket is listed, and any other path is turned into a key
 * prefix through its NLWTS value.
 */
using System.IO.Enumeration;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

namespace garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;

internal class AwsS3FileStorage : BaseFileStorage
{
    private readonly IAmazonS3 _s3Client;
    private readonly string _bucketName;

    public AwsS3FileStorage(string accessKey, string secretKey, string bucketName)
    {
        // The region is fixed to EU West 1 for every client built from keys.
        var config = new AmazonS3Config { RegionEndpoint = RegionEndpoint.EUWest1 };
        _s3Client = new AmazonS3Client(accessKey, secretKey, config);
        _bucketName = bucketName;
    }

    /// <summary>
    /// Takes a ready IAmazonS3 instead of building one, so the region and credentials come from
    /// whoever built that client.
    /// </summary>
    internal AwsS3FileStorage(IAmazonS3 s3Client, string bucketName)
    {
        _s3Client = s3Client;
        _bucketName = bucketName;
    }

    public override async Task<List<IOEntry>> ListDirectories(IOPath path = null, bool recurse = false, CancellationToken cancellationToken = default)
    {
        var prefix = IOPath.IsRoot(path) ? null : path?.NLWTS;

        string continuationToken = null;
        
        var result = new List<IOEntry>();
        
        do
        {
            var request = new ListObjectsV2Request
            {
                BucketName = _bucketName,
                Prefix = prefix,
                Delimiter = "/",
                ContinuationToken = continuationToken
            };

            var response = await _s3Client.ListObjectsV2Async(request, cancellationToken);

            // SDK 4 leaves a response list null when it is empty.
            result.AddRange((response.CommonPrefixes ?? []).Select(p => new IOEntry(p)));
            
            // IsTruncated is nullable, so comparing with true treats a missing value as the last
            // page and ends the loop.
            continuationToken = response.IsTruncated == true ? response.NextContinuationToken : null;
        } while (continuationToken != null);

        // Common prefixes come one level at a time, so recursion lists each folder found in turn.
        if (recurse)
            foreach (var directory in result.ToList())
                result.AddRange(await ListDirectories(directory.Path, true, cancellationToken));
        
        return result;
    }

    public override async Task<List<IOEntry>> ListFiles(IOPath path = null, string fileNameMask = "*", bool recurse = false, CancellationToken cancellationToken = default)
    {
        // With no delimiter S3 returns every key under the prefix at any depth, so recursion
        // happens in one paged listing; with "/" only keys directly under the prefix come back.
        var delimiter = recurse ? null : "/";
        var prefix = IOPath.IsRoot(path) ? null : path?.NLWTS;

        string continuationToken = null;
        
        var result = new List<IOEntry>();
        
        do
        {
            var request = new ListObjectsV2Request
            {
                BucketName = _bucketName,
                Prefix = prefix,
                Delimiter = delimiter,
                ContinuationToken = continuationToken
            };

            var response = await _s3Client.ListObjectsV2Async(request, cancellationToken);

            // The mask is matched against the whole key, not just its last segment, and
            // case-insensitively by default; "*.csv" matches "a/b/x.csv" because "*" also spans
            // slashes.
            result.AddRange((response.S3Objects ?? []).Where(o => FileSystemName.MatchesSimpleExpression(fileNameMask, o.Key)).Select(o => new IOEntry(o.Key)
            {
                Size = o.Size,
                LastModificationTime = o.LastModified
            }));
            
            continuationToken = response.IsTruncated == true ? response.NextContinuationToken : null;
        } while (continuationToken != null);
        
        return result;
    }

    public override async Task<Stream> OpenRead(IOPath path, CancellationToken cancellationToken = default)
    {
        // Disposing the response closes its stream, so the whole object is first copied into
        // memory and rewound to the start for the caller.
        using var response = await _s3Client.GetObjectAsync(_bucketName, path.NLS, cancellationToken);
        var memoryStream = new MemoryStream();
        await response.ResponseStream.CopyToAsync(memoryStream, cancellationToken);
        memoryStream.Position = 0;
        return memoryStream;
    }

    public override async Task<bool> DirectoryExists(IOPath path, CancellationToken cancellationToken = default)
    {
        var request = new ListObjectsV2Request
        {
            BucketName = _bucketName,
            Prefix = path.NLWTS,
            Delimiter = "/",
            MaxKeys = 1
        };

        var response = await _s3Client.ListObjectsV2Async(request, cancellationToken);

        // MaxKeys of one is enough because KeyCount counts both objects and common prefixes, so
        // any key under the prefix makes this true.
        return response.KeyCount != 0;
    }
}
