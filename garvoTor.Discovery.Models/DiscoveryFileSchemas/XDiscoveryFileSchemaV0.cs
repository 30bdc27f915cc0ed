/*
 * Schema version V0 of a discovery file, which only wraps a workspace Discovery.
 */
namespace garvoTor.Discovery.Models.DiscoveryFileSchemas;

public class XDiscoveryFileSchemaV0(garvoTor.Workspace.Discovery discovery) : IDiscoveryFileSchema
{
    public garvoTor.Workspace.Discovery Discovery { get; } = discovery;
}
