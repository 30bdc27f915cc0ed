using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace garvoTor.Workspace
{
    /// <summary>
    /// Base of the schema types that may carry property values; it adds no members of its own.
    /// </summary>
    public abstract partial class CanHavePropertyValues
    {
    }

    /// <summary>
    /// A discovery file: the source system and the objects read from it, with their terms.
    /// </summary>
    public partial class Discovery
    {
        public System.Guid Id { get; set; }

        public string Name { get; set; }

        public System.DateTime Timestamp { get; set; }

        public string? AppVersion { get; set; }

        public DiscoverySourceSystem SourceSystem { get; set; }

        public System.Collections.Generic.List<SourceObject> SourceObjects { get; set; } = new();

        /// <summary>
        /// The whole discovery as YAML, with camel-case keys; members that are null are left out.
        /// </summary>
        public string ToYaml()
        {
            var serializer = new SerializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
                .Build();
            return serializer.Serialize(this);
        }
    }

    public partial class DiscoverySourceSystem
    {
        public string Type { get; set; }
    }

    public partial class SourceObject
    {
        public string Name { get; set; }

        public string? Description { get; set; }

        public System.Collections.Generic.List<Attributes>? Attributes { get; set; }

        public System.Collections.Generic.List<DiscoveryTerm> Terms { get; set; } = new();
    }

    public partial class DiscoveryTerm
    {
        public string Name { get; set; }

        public string? Description { get; set; }

        public bool IsBusinessKey { get; set; }

        public SourceDataType SourceDataType { get; set; }

        public System.Collections.Generic.List<Attributes>? Attributes { get; set; }
    }

    public partial class SourceDataType
    {
        public string Name { get; set; }

        public int? Length { get; set; }

        public int? Precision { get; set; }

        public int? Scale { get; set; }

        public bool IsNullable { get; set; }

        public System.Collections.Generic.List<Attributes>? Attributes { get; set; }
    }

    public partial class Attributes
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
