// Stand-in for the Galralin framework's module extension configuration: records, per module and
// entity, the create and edit form types the configuration was applied to.
using Ixtetor.Galralin.ObjectExtending;

namespace Ixtetor.Galralin.ObjectExtending.Modularity;

public static class ModuleExtensionConfigurationHelper
{
    private static readonly List<AppliedEntityConfiguration> Applied = [];

    public static IReadOnlyList<AppliedEntityConfiguration> AppliedConfigurations
    {
        get
        {
            lock (Applied)
            {
                return Applied.ToList();
            }
        }
    }

    public static void ApplyEntityConfigurationToUi(string moduleName, string entityName, Type[] createFormTypes, Type[] editFormTypes)
    {
        lock (Applied)
        {
            Applied.Add(new AppliedEntityConfiguration(moduleName, entityName, createFormTypes, editFormTypes));
        }
    }
}
