/*
 * Validates a Discovery document with FluentValidation, starting at DiscoveryValidator and
 * descending through nested validators attached with SetValidator. Each constructor creates its
 * own child validators, so one new DiscoveryValidator builds the whole tree. That tree runs from
 * source objects to their terms, unique constraints, lineage and attributes, and from lineage to
 * its model objects and connections.
 */
using FluentValidation;

namespace garvoTor.Workspace;

public class DiscoveryValidator : AbstractValidator<Discovery>
{
    public DiscoveryValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        // There is no NotEmpty, so a null AppVersion passes. The version pattern is the same as
        // for configuration references.
        RuleFor(x => x.AppVersion).Matches(@"^\d+\.\d+\.\d+(-([a-z0-9\.]+))?$");
        RuleFor(x => x.Name).NotEmpty().MaximumLength(255);
        RuleFor(x => x.Description).MaximumLength(4000);
        RuleFor(x => x.Timestamp).NotEmpty();
        RuleFor(x => x.SourceSystem).NotNull();
        // The When guard keeps this rule from reading Type through a null SourceSystem. The null
        // case itself is reported by the NotNull rule above.
        RuleFor(x => x.SourceSystem.Type).NotNull().When(x => x.SourceSystem != null);
        // NotEmpty on a collection fails both for null and for zero items, so a discovery must
        // list at least one source object.
        RuleFor(x => x.SourceObjects).NotEmpty();
        RuleForEach(x => x.SourceObjects).SetValidator(new SourceObjectValidator());
    }
}

public class SourceObjectValidator : AbstractValidator<SourceObject>
{
    public SourceObjectValidator()
    {
        RuleFor(x => x.Name).NotNull();
        RuleFor(x => x.ObjectType).NotNull();
        RuleFor(x => x.Terms).NotEmpty();
        RuleForEach(x => x.Terms).SetValidator(new DiscoveryTermValidator());
        RuleForEach(x => x.Constraints).SetValidator(new UniqueConstraintValidator());
        // DataLineage has no NotNull rule, so lineage is optional. When present, it must list at
        // least one model object.
        RuleFor(x => x.DataLineage).SetValidator(new DataLineageValidator());
        RuleForEach(x => x.Attributes).SetValidator(new AttributesValidator());
    }
}

public class DiscoveryTermValidator : AbstractValidator<DiscoveryTerm>
{
    public DiscoveryTermValidator()
    {
        RuleFor(x => x.Name).NotEmpty().MaximumLength(255);
        RuleFor(x => x.Description).MaximumLength(4000);
        RuleFor(x => x.SourceDataType).NotNull();
        // Unlike SourceDataType, DataType has no NotNull rule, so it may be absent. If it is
        // given, it needs a name.
        RuleFor(x => x.SourceDataType.Name).NotEmpty().When(x => x.SourceDataType != null);
        RuleFor(x => x.DataType.Name).NotEmpty().When(x => x.DataType != null);
        RuleForEach(x => x.Attributes).SetValidator(new AttributesValidator());
    }
}

public class AttributesValidator : AbstractValidator<Attributes>
{
    public AttributesValidator()
    {
        // Keys may hold letters, digits, hyphens and underscores only, up to 100 characters. For
        // example, "col_type-1" passes, while "col type" fails on the space.
        RuleFor(x => x.Key).NotEmpty().MaximumLength(100).Matches(@"^[a-zA-Z0-9\-_]+$");
        RuleFor(x => x.Value).NotEmpty().MaximumLength(255);
    }
}

public class UniqueConstraintValidator : AbstractValidator<UniqueConstraint>
{
    public UniqueConstraintValidator()
    {
        RuleFor(x => x.Name).NotNull();
        RuleFor(x => x.Columns).NotEmpty();
    }
}

public class DataLineageValidator : AbstractValidator<DataLineage>
{
    public DataLineageValidator()
    {
        RuleFor(x => x.ModelObjects).NotEmpty();
        RuleForEach(x => x.ModelObjects).SetValidator(new RefModelObjectValidator());
        RuleForEach(x => x.Connections).SetValidator(new ConnectionValidator());
    }
}

public class RefModelObjectValidator : AbstractValidator<RefModelObject>
{
    public RefModelObjectValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        RuleFor(x => x.Name).NotEmpty();
        RuleFor(x => x.ModelObjectType).NotEmpty();
    }
}
