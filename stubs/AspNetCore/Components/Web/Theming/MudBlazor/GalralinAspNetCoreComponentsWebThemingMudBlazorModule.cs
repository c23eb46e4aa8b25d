// Stand-in for the Galralin MudBlazor theme module: texts and the menu the layout shows.
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Galralin.Modularity;
using Ixtetor.Galralin.MudBlazorUI;
using Ixtetor.Galralin.UI.Navigation;

namespace Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor;

[DependsOn(typeof(GalralinMudBlazorUIModule))]
public class GalralinAspNetCoreComponentsWebThemingMudBlazorModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddLocalization();
        context.Services.AddScoped<MenuManager>();
    }
}
