using System.Collections.Generic;

namespace garvoTor.Discovery.Models.DataStructureModels;

/// <summary>
/// The structure read from one source: its objects (tables, files, entities) and their fields.
/// </summary>
public class SourceSystemModel(string id, string sourceSystemName, string sourceSystemType, string sourceSystemTypeName)
{
    public string Id { get; } = id;

    public string SourceSystemName { get; } = sourceSystemName;

    public string SourceSystemType { get; } = sourceSystemType;

    public string SourceSystemTypeName { get; } = sourceSystemTypeName;

    public List<SourceObjectModel> SourceObjectModels { get; set; } = [];
}
