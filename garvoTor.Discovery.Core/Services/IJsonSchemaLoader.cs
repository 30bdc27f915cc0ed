/*
 * Loads a JsonSchema from a file path, using the Json.Schema library.
 */
using Json.Schema;

namespace garvoTor.Discovery.Core.Services;

public interface IJsonSchemaLoader
{
    JsonSchema LoadFromFile(string path);
}
