/*
 * Wraps the garvoTor-X HTTP API. AuthenticateAsync exchanges client credentials for a token model.
 * GetSourceSystemsAsync and UploadDiscoveryFileAsync each take a bearer token, such as the access
 * token that AuthenticateAsync returns. Each method reads its endpoint URL from SettingsManager
 * and gets a named HttpClient from IHttpClientFactory. Missing settings, non-success statuses,
 * unusable payloads and exceptions caught inside each method are reported through IMessenger and
 * turned into null, an empty list or false rather than thrown. The two API calls add the
 * api-version query parameter through AppendApiVersionParameter.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Messaging;
using garvoTor.Discovery.Models.StorageAdapterModels;

namespace garvoTor.Discovery.Core.Services;

public class GarvotorApiClient : IGarvotorApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Endpoint URLs are read from this at the start of each call rather than cached in fields.
    /// </summary>
    private readonly SettingsManager _settingsManager;
    private readonly IMessenger _messenger;

    public GarvotorApiClient(IHttpClientFactory httpClientFactory, SettingsManager settingsManager, IMessenger messenger)
    {
        _httpClientFactory = httpClientFactory;
        _settingsManager = settingsManager;
        _messenger = messenger;
    }

    /// <summary>
    /// Authenticates with the garvoTor-X API using client credentials
    /// </summary>
    /// <param name="clientId">The client ID</param>
    /// <param name="clientSecret">The client secret</param>
    /// <returns>Token response containing access token</returns>
    public async Task<TokenResponseModel> AuthenticateAsync(string clientId, string clientSecret)
    {
        // Uses a different named client from the "GarvotorApi" one that the two API calls use.
        var httpClient = _httpClientFactory.CreateClient("GarvotorAuth");

        var authenticationEndpointUrl = _settingsManager.GarvotorConnectionAuthenticationEndpointUrl;
        var audience = _settingsManager.GarvotorConnectionAudienceEndpointUrl;

        // Both setting checks return null before any request is built or sent.
        if (string.IsNullOrEmpty(authenticationEndpointUrl))
        {
            _messenger.Send(new LogMessageError("Error connecting to garvoTor-X. No authentication endpoint url was provided"));
            return null;
        }

        if (string.IsNullOrEmpty(audience))
        {
            _messenger.Send(new LogMessageError("Error connecting to garvoTor-X. No audience endpoint url was provided"));
            return null;
        }
        
        // Prepare the request body
        var requestBody = JsonSerializer.Serialize(new
        {
            client_id = clientId,
            client_secret = clientSecret,
            audience = audience,
            grant_type = "client_credentials"
        });
        
        // The JSON property names are the anonymous type's names as written (client_id, grant_type
        // and so on), because the serializer is called with default options.
        var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
        
        try
        {
            // Network failures and timeouts from this call are handled by the catch below rather
            // than the status check.
            var response = await httpClient.PostAsync(authenticationEndpointUrl, content);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _messenger.Send(new LogMessageError($"Failed to authenticate. Status code: {response.StatusCode}. Details: {errorContent}"));
                return null;
            }
            
            var responseContent = await response.Content.ReadAsStringAsync();
            // A body that is the JSON literal null gives null here, which the next check treats as
            // failure. An empty or malformed body throws JsonException, which the catch logs.
            var tokenResponse = JsonSerializer.Deserialize<TokenResponseModel>(responseContent);
            
            // A response that parses but has no access token is treated the same as a failed
            // request.
            if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.AccessToken))
            {
                _messenger.Send(new LogMessageError("Authentication response did not contain a valid access token"));
                return null;
            }
            
            _messenger.Send(new LogMessageInformation("Successfully authenticated with garvoTor-X"));
            return tokenResponse;
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError($"Error during authentication: {ex.Message}", ex));
            return null;
        }
    }
    
    /// <summary>
    /// Retrieves source systems from the garvoTor-X API
    /// </summary>
    /// <param name="bearerToken">The authentication token</param>
    /// <returns>List of source systems</returns>
    public async Task<List<SourceSystemInfo>> GetSourceSystemsAsync(string bearerToken)
    {
        var httpClient = _httpClientFactory.CreateClient("GarvotorApi");

        var baseUrl = _settingsManager.GarvotorConnectionSourceSystemsEndpointUrl;
        
        if (string.IsNullOrEmpty(baseUrl))
        {
            _messenger.Send(new LogMessageError("Error connecting to garvoTor-X. No source systems endpoint url was provided"));
            // Failures in this method return an empty list rather than null, so callers can
            // enumerate the result without a null check.
            return new List<SourceSystemInfo>();
        }
        
        // Unlike the upload, the token goes on this client instance's default headers.
        // CreateClient returns a new HttpClient on each call, so the header is not carried over to
        // the next call.
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);

        var url = AppendApiVersionParameter(baseUrl);
        
        try
        {
            // Network errors and timeouts go to the catch below, which logs them and returns an
            // empty list.
            var response = await httpClient.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                _messenger.Send(new LogMessageError($"Failed to retrieve source systems. Status code: {response.StatusCode}. Details: {errorContent}"));
                return new List<SourceSystemInfo>();
            }
            
            var content = await response.Content.ReadAsStringAsync();
            // The JSON literal null gives null and is handled just below. Malformed JSON throws
            // and ends in the catch instead.
            var sourceSystemsResponse = JsonSerializer.Deserialize<List<SourceSystemInfo>>(content);

            if (sourceSystemsResponse == null)
            {
                _messenger.Send(new LogMessageWarning("Source systems response was empty or invalid"));
                return new List<SourceSystemInfo>();
            }
            
            // OrderBy is stable, so entries with equal names keep the order the API returned them
            // in.
            var results = sourceSystemsResponse.OrderBy(s => s.Name).ToList();
            _messenger.Send(new LogMessageInformation($"Successfully retrieved {results.Count} source system(s) from garvoTor-X"));
            return results;
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError($"Error retrieving source systems: {ex.Message}", ex));
            return new List<SourceSystemInfo>();
        }
    }
    
    /// <summary>
    /// Uploads a discovery file to the garvoTor-X API
    /// </summary>
    /// <param name="bearerToken">The authentication token</param>
    /// <param name="sourceSystemName">Name of the source system</param>
    /// <param name="version">Version of the discovery file (optional)</param>
    /// <param name="description">Description of the upload</param>
    /// <param name="yamlContent">YAML content of the discovery file</param>
    /// <param name="checkExisting">Whether to check if a file with the same content already exists</param>
    /// <returns>True if upload was successful</returns>
    public async Task<bool> UploadDiscoveryFileAsync(string bearerToken, string sourceSystemName, string version, string description, string yamlContent, bool checkExisting = false)
    {
        var httpClient = _httpClientFactory.CreateClient("GarvotorApi");

        var baseUrl = _settingsManager.GarvotorConnectionDataMarketPlaceEndpointUrl;
        
        if (string.IsNullOrEmpty(baseUrl))
        {
            _messenger.Send(new LogMessageError("Error connecting to garvoTor-X. No data marketplace endpoint url was provided"));
            return false;
        }

        // The form and the StringContent parts added to it are disposed when the method exits.
        using var formData = new MultipartFormDataContent();
        try
        {
            // Add required form fields
            formData.Add(new StringContent(sourceSystemName), "ProductName");
            
            // Version is sent only when it is not blank, while ProductName and Description are
            // always added.
            if (!string.IsNullOrWhiteSpace(version))
            {
                formData.Add(new StringContent(version), "Version");
            }
            
            formData.Add(new StringContent(description), "Description");
            
            if (checkExisting)
            {
                // The flag is sent twice: as this form field, which reaches the server, and as a
                // request option below, which is visible only to handlers in the HttpClient
                // pipeline.
                formData.Add(new StringContent("true"), "CheckExisting");
            }
            
            // Add file content
            var fileContent = new StringContent(yamlContent, Encoding.UTF8, "application/x-yaml");
            // The uploaded file is named after the source system, so "Sales" is sent as
            // "Sales.yaml" in the "File" field.
            formData.Add(fileContent, "File", $"{sourceSystemName}.yaml");

            var url = AppendApiVersionParameter(baseUrl);

            // Send request with Bearer token
            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            // The token is set on this request only, so the shared client's default headers are
            // left unchanged.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            if (checkExisting)
            {
                request.Options.Set(GarvotorHttpRequestOptions.CheckExistingKey, true);
            }
            request.Content = formData;

            var response = await httpClient.SendAsync(request);

            // 304 is checked first because it falls outside the 2xx range, and would otherwise be
            // logged as a generic failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
            {
                _messenger.Send(new LogMessageError("The uploaded file already exists as the latest version in the data marketplace."));
                return false;
            }

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync();

                // The error body is parsed as ApiErrorResponseModel when possible. A body that is
                // not JSON throws JsonException and is logged as raw text. A JSON null body logs
                // an empty Error value.
                try
                {
                    var errorResponse = JsonSerializer.Deserialize<ApiErrorResponseModel>(errorContent);

                    _messenger.Send(new LogMessageError($"Failed to upload file. Status code: {response.StatusCode}. Error: {errorResponse?.Exception}"));

                }
                catch (JsonException)
                {
                    _messenger.Send(new LogMessageError($"Failed to upload file. Status code: {response.StatusCode}. Details: {errorContent}"));
                }

                return false;
            }
            
            _messenger.Send(new LogMessageInformation("File successfully uploaded via API"));
            return true;
        }
        catch (Exception ex)
        {
            _messenger.Send(new LogMessageError($"Error uploading discovery file: {ex.Message}", ex));
            return false;
        }
    }

    private static string AppendApiVersionParameter(string url)
    {
        // Any '?' already in the URL switches the separator. For example, "base/systems" becomes
        // "base/systems?api-version=2.0", and "base/systems?x=1" becomes
        // "base/systems?x=1&api-version=2.0".
        var separator = url.Contains('?') ? "&" : "?";
        return $"{url}{separator}api-version=2.0";
    }
}
