/*
 * Describes a Unity Catalog source: workspace URL, personal access token, catalog and schema name,
 * all marked RequiredValidation. The Guid-only constructor empties every string, and Clone copies
 * every value through the JSON constructor.
 */
using garvoTor.Discovery.Validation;
using System;
using System.Text.Json.Serialization;

namespace garvoTor.Discovery.Models.DiscoveryModels.RelationalTableDiscoveryModels;

public class UnityCatalogModel : BaseDiscoveryModel
{
    [JsonConstructor]
    public UnityCatalogModel(Guid id, string name, string workspaceUrl, string personalAccessToken,
        string catalogName, string schemaName, DateTime? lastExecutionTime) : base(id, name, lastExecutionTime)
    {
        WorkspaceUrl = workspaceUrl;
        PersonalAccessToken = personalAccessToken;
        CatalogName = catalogName;
        SchemaName = schemaName;
    }

    public UnityCatalogModel(Guid id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, default) { }

    [RequiredValidation(nameof(WorkspaceUrl))]
    public string WorkspaceUrl { get; set; }

    /// <summary>
    /// The token is the only JsonIgnore property, so it is left out of serialized output; Clone
    /// still copies it.
    /// </summary>
    [RequiredValidation(nameof(PersonalAccessToken))]
    [JsonIgnore]
    public string PersonalAccessToken { get; set; }

    [RequiredValidation(nameof(CatalogName))]
    public string CatalogName { get; set; }

    [RequiredValidation(nameof(SchemaName))]
    public string SchemaName { get; set; }

    public override object Clone()
    {
        // The argument order must match the JSON constructor, with the token second.
        return new UnityCatalogModel(Id, Name, WorkspaceUrl, PersonalAccessToken,
            CatalogName, SchemaName, LastExecutionTime);
    }
}
