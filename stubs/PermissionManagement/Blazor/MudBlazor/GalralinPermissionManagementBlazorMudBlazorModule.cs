// Stand-in for the Galralin permission management module: registers the grant store its dialog uses.
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.PermissionManagement.Blazor.MudBlazor;

public class GalralinPermissionManagementBlazorMudBlazorModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddSingleton<PermissionGrantStore>();
    }
}
