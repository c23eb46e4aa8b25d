/*
 * Wires the IdentityServer MudBlazor UI into the host application. During service configuration it
 * adds a Mapperly object mapper for this module, registers the IdentityServer menu contributor,
 * adds this assembly to the router's assemblies and gives the IdentityServer localization resource
 * a shared UI base resource. After all modules have configured services, it applies entity
 * extension settings to the create and edit forms for clients, identity resources and API
 * resources. That last step goes through a static runner shared by every instance of the module.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.Routing;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Navigation;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.Localization;
using Ixtetor.Galralin.Modularity;
using Ixtetor.Galralin.Threading;
using Ixtetor.Galralin.UI.Navigation;
using Ixtetor.Galralin.Mapperly;
using Ixtetor.Galralin.MudBlazorUI;
using Ixtetor.Galralin.PermissionManagement.Blazor.MudBlazor;
using Ixtetor.Galralin.ObjectExtending;
using Ixtetor.Galralin.ObjectExtending.Modularity;
using Ixtetor.Galralin.IdentityServer.Client.Dtos;
using Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor;

[DependsOn(
    typeof(GalralinIdentityServerApplicationContractsModule),
    typeof(GalralinMapperlyModule),
    typeof(GalralinMudBlazorUIModule),
    typeof(GalralinAspNetCoreComponentsWebThemingMudBlazorModule),
    typeof(GalralinPermissionManagementBlazorMudBlazorModule)
)]
public class GalralinIdentityServerBlazorMudBlazorModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddMapperlyObjectMapper<GalralinIdentityServerBlazorMudBlazorModule>();
        Configure<GalralinNavigationOptions>(options =>
        {
            options.MenuContributors.Add(new GalralinIdentityServerMenuContributor());
        });
        Configure<GalralinRouterOptions>(options =>
        {
            // Adding this assembly lets the router find routable pages declared in this project
            // alongside the host's own.
            options.AdditionalAssemblies.Add(typeof(GalralinIdentityServerBlazorMudBlazorModule).Assembly);
        });

        Configure<GalralinLocalizationOptions>(options =>
        {
            // The GalralinUi resource becomes a base of the IdentityServer resource, so its
            // lookups can also draw on the shared UI texts.
            options
                .Resources
                .Get<GalralinIdentityServerResource>()
                .AddBaseTypes(typeof(global::Localization.Resources.GalralinUi.GalralinUiResource)
                );
        });
    }
    /// <summary>
    /// Static, so every instance of this module uses the same runner.
    /// </summary>
    private static readonly OneTimeRunner OneTimeRunner = new OneTimeRunner();

    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        OneTimeRunner.Run(() =>
        {
            // Each call links extension properties configured for the named module and entity to
            // that entity's create and update DTO forms. The three calls differ only in entity
            // name and DTO types.
            ModuleExtensionConfigurationHelper.ApplyEntityConfigurationToUi(
                "IdentityServer",
                "Client",
                createFormTypes: [typeof(CreateClientDto)],
                editFormTypes: [typeof(UpdateClientDto)]);

            ModuleExtensionConfigurationHelper.ApplyEntityConfigurationToUi(
                "IdentityServer",
                "IdentityResource",
                createFormTypes: [typeof(CreateIdentityResourceDto)],
                editFormTypes: [typeof(UpdateIdentityResourceDto)]);

            ModuleExtensionConfigurationHelper.ApplyEntityConfigurationToUi(
                "IdentityServer",
                "ApiResource",
                createFormTypes: [typeof(CreateApiResourceDto)],
                editFormTypes: [typeof(UpdateApiResourceDto)]);
        });
    }
}
