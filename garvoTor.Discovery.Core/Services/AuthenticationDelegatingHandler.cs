using System.Net.Http.Headers;
using Polly;

namespace garvoTor.Discovery.Core.Services;

public class AuthenticationDelegatingHandler : DelegatingHandler
{
    private readonly IAuthenticationCacheService _authCacheService;

    public AuthenticationDelegatingHandler(IAuthenticationCacheService authCacheService)
    {
        _authCacheService = authCacheService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // First check ResilienceContext properties (for parallel scenarios)
        string? token = null;
        // A token in the properties of the request's own resilience context takes precedence over
        // the shared cache.
        var context = request.GetResilienceContext();
        if (context != null && context.Properties.TryGetValue(new ResiliencePropertyKey<string>("AuthToken"), out var contextToken))
        {
            token = contextToken;
        }

        // Fallback to cache (for sequential scenarios)
        if (token == null)
        {
            token = _authCacheService.GetCachedToken();
        }

        // With no token from either source, the request goes out without an Authorization header.
        // Otherwise any existing header is replaced.
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
