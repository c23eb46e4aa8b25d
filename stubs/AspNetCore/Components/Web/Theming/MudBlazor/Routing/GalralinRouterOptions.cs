// Stand-in for the Galralin theme's router options: the assemblies whose pages the host routes.
using System.Reflection;

namespace Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.Routing;

public class GalralinRouterOptions
{
    public List<Assembly> AdditionalAssemblies { get; } = [];
}
