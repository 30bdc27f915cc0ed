namespace garvoTor.Discovery.Core.Services;

/// <summary>
/// Interface for authentication token caching service
/// </summary>
public interface IAuthenticationCacheService
{
    /// <summary>
    /// Caches a JWT token in memory until it expires
    /// </summary>
    /// <param name="token">The JWT token to cache</param>
    /// <param name="expiresInSeconds">Token lifetime in seconds; the token is kept 60 seconds less</param>
    void CacheToken(string token, int expiresInSeconds);

    /// <summary>
    /// Gets the cached token if available and not expired
    /// </summary>
    /// <returns>The cached token or null if not cached</returns>
    string? GetCachedToken();

    /// <summary>
    /// Clears the cached authentication token
    /// </summary>
    void ClearCache();

    /// <summary>
    /// Gets whether there is a cached token that has not expired
    /// </summary>
    bool HasValidToken { get; }
}
