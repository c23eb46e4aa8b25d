// Stand-in for the Galralin framework's object extending: one application of an entity's extension configuration.
namespace Ixtetor.Galralin.ObjectExtending;

public record AppliedEntityConfiguration(string ModuleName, string EntityName, Type[] CreateFormTypes, Type[] EditFormTypes);
