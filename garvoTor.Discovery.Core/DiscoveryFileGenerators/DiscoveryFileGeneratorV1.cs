/*
 * Builds a discovery document from an in-memory source system model and passes it to a storage
 * adapter. CalculateDiscoveryFileSchema keeps selected objects that have fields, copies names,
 * descriptions and non-empty attributes, turns type precision, scale and length strings into
 * numbers, and wraps the result in XDiscoveryFileSchemaV0. GenerateDiscoveryFileAsync checks that
 * wrapper type before saving and logs validation errors through the messenger instead of throwing.
 * Callers run the calculation first and pass its result to generation.
 */
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryFileSchemas;
using Newtonsoft.Json;
using System.Text.Json;
using garvoTor.Discovery.Config;
using garvoTor.Discovery.Core.Storage;
using garvoTor.Discovery.Messaging;
using garvoTor.Workspace;
using Attributes = garvoTor.Workspace.Attributes;

namespace garvoTor.Discovery.Core.DiscoveryFileGenerators;

public class DiscoveryFileGeneratorV1 : IDiscoveryFileGenerator
{
    /// <summary>
    /// Supplies the application version stamped into every generated file.
    /// </summary>
    private readonly SettingsManager _settingsManager;
    /// <summary>
    /// Receives the warning, debug and error log messages this class produces.
    /// </summary>
    private readonly IMessenger _messenger;

    public DiscoveryFileGeneratorV1(SettingsManager settingsManager, IMessenger messenger)
    {
        _settingsManager = settingsManager;
        _messenger = messenger;
    }

    /// <summary>
    /// Nothing is written to storage here. If no object is selected, the result still comes back,
    /// with an empty SourceObjects list.
    /// </summary>
    public IDiscoveryFileSchema CalculateDiscoveryFileSchema(SourceSystemModel sourceSystemModel)
    {
        var discoverySourceObjects = new List<SourceObject>();

        // Selected tables with no columns are only reported here. The loop below leaves them out
        // of the file.
        var emptySourceObjects = sourceSystemModel.SourceObjectModels.Where(s => s.IsSelected && s.SourceFieldModels.Count == 0);

        if(emptySourceObjects.Any())
        {
            // The query is deferred and runs again here to collect the names, which are joined
            // with commas.
            _messenger.Send(new LogMessageWarning("One ore more entities do not contain any attributes:" + string.Join(", ", emptySourceObjects.Select(o => o.Name)) + ". The discovery file will not contain the meta data of these entities."));
        }

        foreach (var sourceObjectModel in sourceSystemModel.SourceObjectModels.Where(x => x.IsSelected && x.SourceFieldModels.Count > 0).ToList())
        {
            // Attributes with a null or empty value are dropped. If the model's attribute
            // collection is null, Attributes stays null rather than becoming an empty list. The
            // same filter is applied to data type and field attributes below.
            var discoverySourceObject = new SourceObject()
            {
                Name = sourceObjectModel.Name,
                Description = sourceObjectModel.Description,
                Attributes = sourceObjectModel.Attributes?.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => new Attributes()
                {
                    Key = x.Key, 
                    Value = x.Value
                }).ToList()
            };

            foreach (var sourceFieldModel in sourceObjectModel.SourceFieldModels)
            {
                var discoveryTerm = new DiscoveryTerm()
                {
                    Name = sourceFieldModel.Name,
                    Description = sourceFieldModel.Description
                };

                // Emptiness is checked on the raw string before the "max" mapping. So "" gives
                // null, "max" gives -1 and "255" gives 255.
                var isLengthEmpty = sourceFieldModel.SourceDataType.Length.Equals(string.Empty);

                // Turns "max" back into -1 so that Length can be parsed as an int. Any other
                // non-numeric length makes int.Parse throw.
                var maxLengthRestricted = sourceFieldModel.SourceDataType.Length.Equals("max", StringComparison.OrdinalIgnoreCase) ? "-1" : sourceFieldModel.SourceDataType.Length;

                // Precision and Scale work the same way: an empty string gives null, anything else
                // goes through int.Parse, so "10" and "2" give 10 and 2. These strings must not be
                // null, because Equals is called on them.
                discoveryTerm.SourceDataType = new SourceDataType()
                {
                    Name = sourceFieldModel.SourceDataType.Name,
                    Precision = sourceFieldModel.SourceDataType.Precision.Equals(string.Empty) ? null : int.Parse(sourceFieldModel.SourceDataType.Precision),
                    Scale = sourceFieldModel.SourceDataType.Scale.Equals(string.Empty) ? null : int.Parse(sourceFieldModel.SourceDataType.Scale),
                    Length = isLengthEmpty ? null : int.Parse(maxLengthRestricted),

                    Attributes = sourceFieldModel.SourceDataType.Attributes?.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => new Attributes()
                    {
                        Key = x.Key,
                        Value = x.Value
                    }).ToList(),

                    IsNullable = sourceFieldModel.SourceDataType.IsNullable
                };

                discoveryTerm.Attributes = sourceFieldModel.Attributes?.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => new Attributes()
                {
                    Key = x.Key,
                    Value = x.Value
                }).ToList();

                // A primary key column is written as a business key.
                discoveryTerm.IsBusinessKey = sourceFieldModel.IsPrimaryKey;

                // Terms keep the order of the model's field collection.
                discoverySourceObject.Terms.Add(discoveryTerm);
            }

            discoverySourceObjects.Add(discoverySourceObject);
        }

        // Read once per call, so the debug log and the file carry the same version.
        var version = _settingsManager.Version;

        _messenger.Send(new LogMessageDebug($"Generating discovery file for source system {sourceSystemModel.SourceSystemName} with version {version}."));

        var discovery = new garvoTor.Workspace.Discovery()
        {
            // Every generated file gets a new id and a UTC timestamp, so repeated runs never
            // produce identical files.
            Id = Guid.NewGuid(),
            Name = sourceSystemModel.SourceSystemName,
            Timestamp = DateTime.UtcNow,
            SourceSystem = new DiscoverySourceSystem()
            {
                Type = sourceSystemModel.SourceSystemType
            },
            SourceObjects = discoverySourceObjects,
            AppVersion = version
        };

        // The result is wrapped in the V0 schema type, which is the only type the validation below
        // accepts.
        return new XDiscoveryFileSchemaV0(discovery);
    }

    /// <summary>
    /// The only check is the runtime type of the schema. Its content is not checked.
    /// </summary>
    private (bool, List<string>) ValidateDiscoveryFileSchema(IDiscoveryFileSchema discoveryFileSchema)
    {
        // Starts valid and is cleared only by the type check below. The error list is empty when
        // the schema passes.
        var isValid = true;

        var errors = new List<string>();

        if (discoveryFileSchema is not XDiscoveryFileSchemaV0)
        {
            isValid = false;

            errors.Add("Discovery file schema is not of type XDiscoveryFileSchemaV0.");
        }

        return (isValid, errors);
    }

    /// <summary>
    /// Validation runs before any storage call. On success, the adapter's own result is returned
    /// unchanged, and any exception it raises reaches the caller.
    /// </summary>
    public async Task<bool> GenerateDiscoveryFileAsync(IDiscoveryFileSchema discoveryFileSchema, IDiscoveryStorageAdapter storageAdapter)
    {
        var (isValid, errors) = ValidateDiscoveryFileSchema(discoveryFileSchema);

        // On failure each error is logged and nothing is saved. The caller gets only false.
        if (!isValid)
        {
            foreach (var error in errors)
            {
                _messenger.Send(new LogMessageError("Error while validating discovery file: " + error + "."));
            }

            return false;
        }

        return await storageAdapter.SaveDiscoveryFileAsync(discoveryFileSchema);
    }
}
