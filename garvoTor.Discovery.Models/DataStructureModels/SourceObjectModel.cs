/*
 * One object read from a source, with its schema, fields and extra attributes; the constructor
 * sets neither Description nor IsSelected, so they start null and false.
 */
using System.Collections.Generic;

namespace garvoTor.Discovery.Models.DataStructureModels;

public class SourceObjectModel(string name, string schema)
{
    public string Name { get; set; } = name;

    public string Schema { get; set; } = schema;

    public string Description { get; set; }

    public bool IsSelected { get; set; }

    public List<SourceFieldModel> SourceFieldModels { get; set; } = [];

    public List<Attributes> Attributes { get; set; } = [];
}
