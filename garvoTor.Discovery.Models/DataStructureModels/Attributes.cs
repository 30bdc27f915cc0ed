/*
 * One key and value; objects, fields and data types hold lists of these.
 */
namespace garvoTor.Discovery.Models.DataStructureModels;

public class Attributes(string key, string value)
{
    public string Key { get; set; } = key;

    public string Value { get; set; } = value;
}
