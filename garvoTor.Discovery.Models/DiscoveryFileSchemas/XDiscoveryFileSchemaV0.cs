namespace garvoTor.Discovery.Models.DiscoveryFileSchemas;

public class XDiscoveryFileSchemaV0(global::garvoTor.Workspace.Discovery discovery) : IDiscoveryFileSchema
{
    public global::garvoTor.Workspace.Discovery Discovery { get; } = discovery;
}
