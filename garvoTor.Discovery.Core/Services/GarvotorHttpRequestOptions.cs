/*
 * Holds the request-option key that marks uploads asking for an existing-file check.
 */
using System.Net.Http;

namespace garvoTor.Discovery.Core.Services;

public static class GarvotorHttpRequestOptions
{
    public static readonly HttpRequestOptionsKey<bool> CheckExistingKey = new("CheckExisting");
}
