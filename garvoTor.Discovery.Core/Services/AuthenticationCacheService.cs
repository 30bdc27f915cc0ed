/*
 * Keeps one bearer token and its expiry time behind a single lock, so every caller sharing this
 * instance reuses the same token until it counts as expired. A token that has expired is dropped
 * on the next read.
 */
namespace garvoTor.Discovery.Core.Services;

/// <summary>
/// In-memory implementation of authentication cache service.
/// Thread-safe caching of bearer tokens with expiration.
/// </summary>
public class AuthenticationCacheService : IAuthenticationCacheService
{
    private readonly Lock _lock = new();
    private string? _cachedToken;
    private DateTime _tokenExpiration;

    public void CacheToken(string token, int expiresInSeconds)
    {
        using (_lock.EnterScope())
        {
            _cachedToken = token;
            // Expiry is set 60 seconds early: an expiresIn of 3600 makes the token stale after
            // 3540 seconds, and any value of 60 or less makes it stale at once.
            _tokenExpiration = DateTime.UtcNow.AddSeconds(expiresInSeconds - 60); // 60 second buffer
        }
    }

    public string? GetCachedToken()
    {
        using (_lock.EnterScope())
        {
            if (string.IsNullOrEmpty(_cachedToken))
                return null;

            if (DateTime.UtcNow >= _tokenExpiration)
            {
                // The lock is re-entered here from the same thread, which Lock allows.
                ClearCache();
                return null;
            }

            return _cachedToken;
        }
    }

    public void ClearCache()
    {
        using (_lock.EnterScope())
        {
            _cachedToken = null;
            _tokenExpiration = DateTime.MinValue;
        }
    }

    public bool HasValidToken
    {
        get
        {
            using (_lock.EnterScope())
            {
                // Applies the same test as GetCachedToken but never clears an expired token.
                return !string.IsNullOrEmpty(_cachedToken) && DateTime.UtcNow < _tokenExpiration;
            }
        }
    }
}
