namespace garvoTor.Discovery.Core.Services;

/// <summary>
/// Interface for authentication token caching service
/// </summary>
public interface IAuthenticationCacheService
{
    /// <summary>
    /// Caches a JWT token in memory until explicit logout
    /// </summary>
    /// <param name="token">The JWT token to cache</param>
    /// <param name="expiresInSeconds">Token expiry in seconds (stored but tokens valid until logout)</param>
    void CacheToken(string token, int expiresInSeconds);

    /// <summary>
    /// Gets the cached token if available (no expiry checking)
    /// </summary>
    /// <returns>The cached token or null if not cached</returns>
    string? GetCachedToken();

    /// <summary>
    /// Clears the cached authentication token
    /// </summary>
    void ClearCache();

    /// <summary>
    /// Gets whether there is a valid cached token (simple null check)
    /// </summary>
    bool HasValidToken { get; }
}
