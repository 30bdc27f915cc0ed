using System.Collections.Generic;

namespace garvoTor.Discovery.Models.DataStructureModels;

/// <summary>
/// A field's type as the source names it. Length, precision and scale are texts, empty when the
/// type has none.
/// </summary>
public class Datatype(string name, string length, string precision, string scale, bool isNullable)
{
    public string Name { get; set; } = name;

    public string Length { get; set; } = length;

    public string Precision { get; set; } = precision;

    public string Scale { get; set; } = scale;

    public bool IsNullable { get; set; } = isNullable;

    public List<Attributes> Attributes { get; set; } = [];
}
