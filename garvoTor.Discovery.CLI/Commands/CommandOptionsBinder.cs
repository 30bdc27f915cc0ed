/*
 * Turns a System.CommandLine parse result into one CommandOptions object. The constructor stores
 * the argument and option objects, and GetBoundValue later reads each value from the parse result
 * by looking up those same objects. Values that come back null become empty strings or empty
 * arrays, except the output path.
 */
namespace garvoTor.Discovery.CLI.Commands;

using System.CommandLine;
using System.CommandLine.Binding;

public class CommandOptionsBinder : BinderBase<CommandOptions>
{
    /// <summary>
    /// These must be the very instances added to the command, since ParseResult looks values up by
    /// the symbol object, not by its name.
    /// </summary>
    private readonly Argument<string> _discoveryTypeArg;
    private readonly Option<string> _nameOption;
    private readonly Option<string[]> _propertiesOption;
    private readonly Option<string> _propertiesFileOption;
    private readonly Option<string> _outputPathOption;
    private readonly Option<string[]> _sensitivePropsOption;
    private readonly Option<string[]> _apiPropsOption;
    private readonly Option<bool> _listOption;
    private readonly Option<bool> _deleteAfterOption;

    /// <summary>
    /// Several parameters share a type, such as the four Option&lt;string&gt; ones, so passing them
    /// in the wrong order still compiles but binds values to the wrong properties.
    /// </summary>
    public CommandOptionsBinder(
        Argument<string> discoveryTypeArg,
        Option<string> nameOption,
        Option<string[]> propertiesOption,
        Option<string> propertiesFileOption,
        Option<string> outputPathOption,
        Option<string[]> sensitivePropsOption,
        Option<string[]> apiPropsOption,
        Option<bool> listOption,
        Option<bool> deleteAfterOption)
    {
        _discoveryTypeArg = discoveryTypeArg;
        _nameOption = nameOption;
        _propertiesOption = propertiesOption;
        _propertiesFileOption = propertiesFileOption;
        _outputPathOption = outputPathOption;
        _sensitivePropsOption = sensitivePropsOption;
        _apiPropsOption = apiPropsOption;
        _listOption = listOption;
        _deleteAfterOption = deleteAfterOption;
    }

    /// <summary>
    /// A missing name gives an empty string and missing lists give empty arrays, so consumers need
    /// no null checks there. OutputPath is passed through as-is and can be null. Missing bool flags
    /// read as false.
    /// </summary>
    protected override CommandOptions GetBoundValue(BindingContext bindingContext) =>
        new()
        {
            DiscoveryType = bindingContext.ParseResult.GetValueForArgument(_discoveryTypeArg),
            DiscoveryName = bindingContext.ParseResult.GetValueForOption(_nameOption) ?? string.Empty,
            Properties = bindingContext.ParseResult.GetValueForOption(_propertiesOption) ?? Array.Empty<string>(),
            PropertiesFile = bindingContext.ParseResult.GetValueForOption(_propertiesFileOption) ?? string.Empty,
            OutputPath = bindingContext.ParseResult.GetValueForOption(_outputPathOption),
            SensitiveProperties = bindingContext.ParseResult.GetValueForOption(_sensitivePropsOption) ?? Array.Empty<string>(),
            ApiConnectionAttributes = bindingContext.ParseResult.GetValueForOption(_apiPropsOption) ?? Array.Empty<string>(),
            List = bindingContext.ParseResult.GetValueForOption(_listOption),
            DeleteAfter = bindingContext.ParseResult.GetValueForOption(_deleteAfterOption)
        };
}
