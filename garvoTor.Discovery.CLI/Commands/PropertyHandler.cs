/*
 * Turns property sources into flat string dictionaries. A file is read by a parser chosen from its
 * extension, command-line arguments are parsed as key=value strings, and MergeProperties combines
 * several sets so that the last one wins. Each file reader keeps only simple top-level key/value
 * pairs and drops nested or non-text structure. A key that repeats within one source keeps its
 * last value, because every reader assigns through the indexer.
 */
namespace garvoTor.Discovery.CLI.Commands;

using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using Tomlyn;

/// <summary>
/// Provides file-based property configuration reading and parsing services.
/// </summary>
public static class PropertyHandler
{
    /// <summary>
    /// Reads properties from a configuration file based on its extension.
    /// </summary>
    /// <param name="filePath">The path to the configuration file.</param>
    /// <returns>A dictionary of property names and values.</returns>
    /// <exception cref="NotSupportedException">Thrown when the file extension is not supported.</exception>
    public static Dictionary<string, string> ReadPropertiesFromFile(string filePath)
    {
        // Lower-casing lets ".JSON" and ".Yaml" match too; a path with no extension gives an empty
        // string and ends in the NotSupportedException arm.
        string extension = Path.GetExtension(filePath).ToLowerInvariant();

        return extension switch
        {
            ".csv" => ReadCsvFile(filePath),
            ".env" => ReadEnvFile(filePath),
            ".ini" => ReadIniFile(filePath),
            ".json" => ReadJsonFile(filePath),
            ".toml" => ReadTomlFile(filePath),
            ".xml" => ReadXmlFile(filePath),
            ".yml" or ".yaml" => ReadYamlFile(filePath),
            _ => throw new NotSupportedException($"File format {extension} is not supported")
        };
    }

    /// <summary>
    /// Parses property-value pairs from command line arguments.
    /// </summary>
    /// <param name="properties">The array of property=value strings.</param>
    /// <returns>A dictionary of property names and values.</returns>
    public static Dictionary<string, string> ParseCommandLineProperties(string[] properties)
    {
        var result = new Dictionary<string, string>();

        foreach (string property in properties)
        {
            // The split happens only at the first '=', so "Url=a=b" gives key "Url" and value
            // "a=b". An argument without '=' is dropped without notice, and neither part is
            // trimmed.
            string[] parts = property.Split('=', 2);
            if (parts.Length == 2)
            {
                result[parts[0]] = parts[1];
            }
        }

        return result;
    }

    /// <summary>
    /// Merges multiple property dictionaries, with later sources overriding earlier ones.
    /// </summary>
    /// <param name="propertySets">The property dictionaries to merge, ordered by precedence.</param>
    /// <returns>A merged dictionary of property names and values.</returns>
    public static Dictionary<string, string> MergeProperties(params Dictionary<string, string>[] propertySets)
    {
        var result = new Dictionary<string, string>();

        foreach (Dictionary<string, string> propertySet in propertySets)
        {
            foreach (KeyValuePair<string, string> kvp in propertySet)
            {
                // Overwriting through the indexer is what gives later sets precedence: merging
                // {A:1, B:2} with {B:3} yields {A:1, B:3}.
                result[kvp.Key] = kvp.Value;
            }
        }

        return result;
    }

    private static Dictionary<string, string> ReadCsvFile(string filePath)
    {
        string[] lines = File.ReadAllLines(filePath);
        // Only the header line and the first data line are used; any further lines are ignored.
        if (lines.Length < 2)
        {
            throw new FormatException("CSV file must have at least two lines (header and data)");
        }

        // Both lines are split at every comma with no handling of quotes, and only the values have
        // surrounding double quotes trimmed.
        string[] headers = lines[0].Split(',');
        string[] values = lines[1].Split(',');

        var result = new Dictionary<string, string>();
        for (int i = 0; i < headers.Length; i++)
        {
            // When there are more headers than values, the extra headers get no entry.
            if (i < values.Length)
            {
                result[headers[i]] = values[i].Trim('"');
            }
        }

        return result;
    }

    private static Dictionary<string, string> ReadEnvFile(string filePath)
    {
        var result = new Dictionary<string, string>();
        string[] lines = File.ReadAllLines(filePath);

        foreach (string line in lines)
        {
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('#'))
            {
                continue;
            }

            string[] parts = line.Split('=', 2);
            if (parts.Length == 2)
            {
                // Only the value is trimmed; the key keeps any spaces, so "NAME = x" stores key
                // "NAME " with value "x".
                string value = parts[1].Trim();
                // Remove quotes if present
                if (value.StartsWith('"') && value.EndsWith('"'))
                {
                    // Strips one quote character from each end: "\"demo\"" becomes "demo".
                    value = value[1..^1];
                }

                result[parts[0]] = value;
            }
        }

        return result;
    }

    private static Dictionary<string, string> ReadIniFile(string filePath)
    {
        var result = new Dictionary<string, string>();
        string[] lines = File.ReadAllLines(filePath);

        foreach (string line in lines)
        {
            // Section headers are skipped rather than used as prefixes, so keys from different
            // sections share one dictionary and a later section overwrites an earlier one.
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('[') || line.StartsWith(';') || line.StartsWith('#'))
            {
                continue;
            }

            string[] parts = line.Split('=', 2);
            if (parts.Length == 2)
            {
                result[parts[0].Trim()] = parts[1].Trim();
            }
        }

        return result;
    }

    private static Dictionary<string, string> ReadJsonFile(string filePath)
    {
        string jsonContent = File.ReadAllText(filePath);
        using JsonDocument document = JsonDocument.Parse(jsonContent);
        Dictionary<string, string> result = new Dictionary<string, string>();

        foreach (JsonProperty property in document.RootElement.EnumerateObject())
        {
            // GetString requires a JSON string value; a number, boolean, object or array makes it
            // throw, while a JSON null is stored as an empty string.
            result[property.Name] = property.Value.GetString() ?? string.Empty;
        }

        return result;
    }

    private static Dictionary<string, string> ReadTomlFile(string filePath)
    {
        string content = File.ReadAllText(filePath);
        var table = Toml.ToModel(content);
        var result = new Dictionary<string, string>();

        foreach (KeyValuePair<string, object> kvp in table)
        {
            // Only top-level string values are kept; numbers, booleans, arrays and nested tables
            // are skipped.
            if (kvp.Value is string stringValue)
            {
                result[kvp.Key] = stringValue;
            }
        }

        return result;
    }

    private static Dictionary<string, string> ReadXmlFile(string filePath)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(filePath);
        Dictionary<string, string> result = new Dictionary<string, string>();

        // Assuming a simple XML structure with direct child elements
        foreach (XmlNode node in doc.DocumentElement!.ChildNodes)
        {
            // Only direct children of the root element become entries, and InnerText joins the
            // text of any nested elements into one value.
            if (node.NodeType == XmlNodeType.Element)
            {
                result[node.Name] = node.InnerText;
            }
        }

        return result;
    }

    private static Dictionary<string, string> ReadYamlFile(string filePath)
    {
        string content = File.ReadAllText(filePath);
        Dictionary<string, string> result = new Dictionary<string, string>();

        // Simple YAML parser (doesn't handle complex structures, nested objects, etc.)
        string[] lines = content.Split('\n');
        // Splitting on '\n' leaves a trailing '\r' on Windows line endings, which the Trim of the
        // value removes.
        foreach (string line in lines)
        {
            // Skip empty lines and comments
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('#'))
            {
                continue;
            }

            // Match simple key: value pairs
            Match match = Regex.Match(line, @"^([^:]+):\s*(.*)$", RegexOptions.None, TimeSpan.FromSeconds(1));
            if (match.Success)
            {
                string key = match.Groups[1].Value.Trim();
                string value = match.Groups[2].Value.Trim();

                // Remove quotes if present
                if ((value.StartsWith('"') && value.EndsWith('"')) ||
                    (value.StartsWith('\'') && value.EndsWith('\'')))
                {
                    // The same quote removal accepts either single or double quotes, as long as
                    // both ends match.
                    value = value[1..^1];
                }

                result[key] = value;
            }
        }

        return result;
    }
}
