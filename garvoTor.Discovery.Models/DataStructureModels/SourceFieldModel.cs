/*
 * One field of a source object: its name, source data type, primary-key flag and extra attributes;
 * the constructor does not set Description, so it starts null.
 */
using System.Collections.Generic;

namespace garvoTor.Discovery.Models.DataStructureModels;

public class SourceFieldModel(string name, Datatype sourceDataType, bool isPrimaryKey = false)
{
    public string Name { get; set; } = name;

    public string Description { get; set; }

    public Datatype SourceDataType { get; set; } = sourceDataType;

    public bool IsPrimaryKey { get; set; } = isPrimaryKey;

    public List<Attributes> Attributes { get; set; } = [];
}
