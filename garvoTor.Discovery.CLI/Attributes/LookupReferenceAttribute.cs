/*
 * An attribute without members that is allowed only on properties, so its presence alone carries
 * meaning.
 */
namespace garvoTor.Discovery.CLI.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class LookupReferenceAttribute : Attribute;
