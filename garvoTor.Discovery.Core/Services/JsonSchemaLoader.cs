/*
 * Loads a JSON Schema from a file path through the IJsonSchemaLoader interface.
 */
using Json.Schema;

namespace garvoTor.Discovery.Core.Services;

public sealed class JsonSchemaLoader : IJsonSchemaLoader
{
    public JsonSchema LoadFromFile(string path)
        => JsonSchema.FromFile(path);
}
