/*
 * Receives a JSON error body whose camelCase field names map to these properties; a missing field
 * leaves its property null, or 0 for StatusCode.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.StorageAdapterModels;

public class ApiErrorResponseModel
{
    [JsonPropertyName("messages")]
    public List<string> Messages { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; }

    [JsonPropertyName("exception")]
    public string Exception { get; set; }

    [JsonPropertyName("errorId")]
    public string ErrorId { get; set; }

    [JsonPropertyName("supportMessage")]
    public string SupportMessage { get; set; }

    [JsonPropertyName("statusCode")]
    public int StatusCode { get; set; }
}
