/*
 * Binds a token endpoint's snake_case JSON fields; ExpiresIn is an int and stays 0 when the field
 * is missing.
 */
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.StorageAdapterModels;

public class TokenResponseModel
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }

    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonPropertyName("token_type")]
    public string TokenType { get; set; }
}
