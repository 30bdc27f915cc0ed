/*
 * Receives a source system's id, name and latest version from JSON, and builds a label for
 * display.
 */
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.StorageAdapterModels;

public class SourceSystemInfo
{
    public string DisplayName
    {
        get
        {
            // Name "Sales" with LastVersion "3" gives "Sales (v3)"; a null or empty LastVersion
            // gives Name alone.
            return !string.IsNullOrEmpty(LastVersion) ? $"{Name} (v{LastVersion})" : Name;
        }
    }

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("lastVersion")]
    public string LastVersion { get; set; } = string.Empty;
}
