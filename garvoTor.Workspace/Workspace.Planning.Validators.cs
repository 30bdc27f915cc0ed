/*
 * Validates planning entities with FluentValidation through two separate roots. ProjectValidator
 * checks a SemanticProject and the format of its ConfigurationReference.
 * SemanticModelObjectValidator walks a model object's terms, dataflows and relationships. From
 * there it reaches dataflow sets with their model objects and term mappings, and relationship
 * terms.
 */
using FluentValidation;

namespace garvoTor.Workspace;

public class ProjectValidator : AbstractValidator<SemanticProject>
{
    public ProjectValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.Name).NotEmpty().MinimumLength(1).MaximumLength(255);
        // A null Configuration fails NotNull. A present one must also pass the id and version
        // format checks in ConfigurationReferenceValidator.
        RuleFor(x => x.Configuration).NotNull().SetValidator(new ConfigurationReferenceValidator());
    }
}

public class ConfigurationReferenceValidator : AbstractValidator<ConfigurationReference>
{
    public ConfigurationReferenceValidator()
    {
        // The id has three dot-separated parts: a name of at least three characters that starts
        // and ends with a letter, then Implementation (first letter in either case), then a second
        // name that may also contain hyphens, underscores and dots. For example,
        // "crm.Implementation.sales.eu" passes, but "ab.Implementation.x" fails, because each name
        // needs three or more characters.
        RuleFor(x => x.Id).NotEmpty().Matches(@"^([a-zA-Z][a-zA-Z0-9]+[a-zA-Z])\.(Implementation|implementation)\.([a-zA-Z][a-zA-Z0-9\-_\.]+[a-zA-Z])$");
        // Three dot-separated numbers, as in "1.2.3". A suffix after a hyphen is allowed in lower
        // case only, as in "1.2.3-rc.1".
        RuleFor(x => x.Version).NotEmpty().Matches(@"^\d+\.\d+\.\d+(-([a-z0-9\.]+))?$");
    }
}

public class SemanticModelObjectValidator : AbstractValidator<SemanticModelObject>
{
    public SemanticModelObjectValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.Name).NotEmpty().MaximumLength(255);
        RuleFor(x => x.ModelObjectTypeId).NotEmpty();
        RuleForEach(x => x.Terms).SetValidator(new TermValidator());
        // Dataflows get an inline validator with no rules of their own, so only each dataflow's
        // DataflowSets are checked.
        RuleForEach(x => x.Dataflows).ChildRules(df =>
        {
            df.RuleForEach(x => x.DataflowSets).SetValidator(new DataflowSetValidator());
        });

        RuleForEach(x => x.Relationships).SetValidator(new SemanticModelObjectRelationshipValidator());
    }
}

public class DataflowSetValidator : AbstractValidator<DataflowSet>
{
    public DataflowSetValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.Name).NotEmpty().MinimumLength(1).MaximumLength(255);

        RuleForEach(x => x.DataflowModelObjects).SetValidator(new DataflowModelObjectValidator());
        RuleForEach(x => x.TermMappings).SetValidator(new TermMappingValidator());
    }
}

public class DataflowModelObjectValidator : AbstractValidator<DataflowModelObject>
{
    public DataflowModelObjectValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.SourceModelObjectId).NotEmpty();
        RuleFor(x => x.Alias).NotEmpty();
    }
}

public class TermMappingValidator : AbstractValidator<TermMappings>
{
    public TermMappingValidator()
    {
        // TermId is a non-nullable Guid, so NotEmpty here fails only for Guid.Empty.
        RuleFor(x => x.TermId).NotEmpty();
    }
}

public class SemanticModelObjectRelationshipValidator : AbstractValidator<Relationship>
{
    public SemanticModelObjectRelationshipValidator()
    {
        RuleFor(x => x.Role).NotEmpty().MaximumLength(255);
        RuleFor(x => x.ReferencedModelObjectId).NotEmpty();
        RuleForEach(x => x.RelationshipTerms).SetValidator(new ReferencedTermValidator());
    }
}

public class ReferencedTermValidator : AbstractValidator<ReferencedTerm>
{
    public ReferencedTermValidator()
    {
        RuleFor(x => x.ReferenceTermId).NotEmpty();
        RuleFor(x => x.TermId).NotEmpty();
    }
}

public class TermValidator : AbstractValidator<Term>
{
    public TermValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.Name).NotEmpty().MinimumLength(1).MaximumLength(255);
        // NotEmpty rejects a missing DataType, making a data type mandatory for every term.
        RuleFor(x => x.DataType).NotEmpty();
    }
}
