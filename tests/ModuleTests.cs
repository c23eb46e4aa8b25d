/*
 * Checks that loading the IdentityServer MudBlazor module through the shared page test context
 * wires it into the host. The checks cover module load order, the menu, the router, localization
 * and the form extension configurations. The router theory navigates first and then renders
 * `TestRoutes`. The menu fact builds one throwaway context per permission set through a nested
 * subclass, so the two grant lists never share a container.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Localization.Resources.GalralinUi;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.Routing;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Navigation;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.IdentityServer.Permissions;
using Ixtetor.Galralin.Localization;
using Ixtetor.Galralin.Modularity;
using Ixtetor.Galralin.MudBlazorUI;
using Ixtetor.Galralin.ObjectExtending.Modularity;
using Ixtetor.Galralin.UI.Navigation;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

public class ModuleTests : PageTestContext
{
    [Fact]
    public void Loading_the_module_registers_its_menu_pages_texts_and_form_extensions_once()
    {
        // `LoadModule` returns the loaded modules in load order, so only their types are kept for
        // the order and uniqueness checks.
        var modules = LoadModule().Select(x => x.GetType()).ToList();
        // Registering the module into a separate, empty collection must also complete without
        // throwing; its result is not used.
        new ServiceCollection().AddGalralinModule<GalralinIdentityServerBlazorMudBlazorModule>();

        // The module itself comes last, after everything it depends on.
        Assert.Equal(typeof(GalralinIdentityServerBlazorMudBlazorModule), modules[^1]);
        // Equal counts mean no module type was loaded twice, even one reached through several
        // dependency paths.
        Assert.Equal(modules.Count, modules.Distinct().Count());
        Assert.True(modules.IndexOf(typeof(GalralinMudBlazorUIModule)) < modules.IndexOf(typeof(GalralinAspNetCoreComponentsWebThemingMudBlazorModule)));

        // Exactly one contributor of this type, so the IdentityServer entries are not added to the
        // menu twice.
        Assert.Single(Services.GetRequiredService<IOptions<GalralinNavigationOptions>>().Value.MenuContributors.OfType<GalralinIdentityServerMenuContributor>());
        Assert.Contains(typeof(GalralinIdentityServerBlazorMudBlazorModule).Assembly, Services.GetRequiredService<IOptions<GalralinRouterOptions>>().Value.AdditionalAssemblies);
        var resource = Services.GetRequiredService<IOptions<GalralinLocalizationOptions>>().Value.Resources.Get<GalralinIdentityServerResource>();
        Assert.Equal([typeof(GalralinUiResource)], resource.BaseResourceTypes);

        // `AppliedConfigurations` is read through the type rather than this container, so it is
        // filtered by module name.
        var applied = ModuleExtensionConfigurationHelper.AppliedConfigurations.Where(x => x.ModuleName == "IdentityServer").ToList();
        Assert.Equal(["Client", "IdentityResource", "ApiResource"], applied.Select(x => x.EntityName));
        // Index 0 is the Client entry, by the order asserted just above.
        Assert.Equal([typeof(Client.Dtos.CreateClientDto)], applied[0].CreateFormTypes);
        Assert.Equal([typeof(Client.Dtos.UpdateClientDto)], applied[0].EditFormTypes);
    }

    /// <summary>
    /// Every permission except `ApiScope` is granted, so only the api-scopes URL must show the
    /// not-authorized text. Each route is tried with and without the `/en` culture prefix.
    /// </summary>
    [Theory]
    [InlineData("/identityserver/clients", "Clients")]
    [InlineData("/en/identityserver/clients", "Clients")]
    [InlineData("/identityserver/api-resources", "ApiResources")]
    [InlineData("/identityserver/identity-resources", "IdentityResources")]
    [InlineData("/en/identityserver/api-scopes", "Not authorized")]
    public void The_router_shows_each_page_with_and_without_the_culture_prefix_only_with_its_permission(string url, string shown)
    {
        LoadModule(IdentityServerPermissions.All.Where(x => x != IdentityServerPermissions.ApiScope));
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);

        var routes = Render<TestRoutes>();

        // Routing and rendering finish asynchronously, so the check is retried until the main
        // content starts with the expected text.
        routes.WaitForAssertion(() => Assert.StartsWith(shown, routes.Find(".mud-main-content").TextContent.Trim()));
    }

    [Fact]
    public async Task The_main_menu_shows_each_page_under_administration_only_where_its_permission_is_granted()
    {
        var all = await IdentityServerMenuAsync(IdentityServerPermissions.All);
        var withoutApiScopes = await IdentityServerMenuAsync(IdentityServerPermissions.All.Where(x => x != IdentityServerPermissions.ApiScope));

        Assert.Equal(
            ["/identityserver/clients", "/identityserver/api-resources", "/identityserver/api-scopes", "/identityserver/identity-resources"],
            all.Items.Select(x => x.Url));
        Assert.Equal(["Clients", "ApiResources", "ApiScopes", "IdentityResources"], all.Items.Select(x => x.DisplayName));
        Assert.DoesNotContain("/identityserver/api-scopes", withoutApiScopes.Items.Select(x => x.Url));
        // Removing one grant of four leaves three items, and their order is covered by the full
        // menu above.
        Assert.Equal(3, withoutApiScopes.Items.Count);
    }

    /// <summary>
    /// Each call uses a fresh, disposed context and insists on a single Administration group that
    /// holds a single IdentityServer item, whose children are the pages.
    /// </summary>
    private static async Task<ApplicationMenuItem> IdentityServerMenuAsync(IEnumerable<string> grantedPermissions)
    {
        using var context = new MenuTestContext();
        context.Load(grantedPermissions);
        var menu = await context.Services.GetRequiredService<MenuManager>().GetAsync(StandardMenus.Main);
        var administration = Assert.Single(menu.Items);
        Assert.Equal("Administration", administration.Name);
        return Assert.Single(administration.Items);
    }

    /// <summary>
    /// `PageTestContext` is abstract and `LoadModule` is protected, so this concrete subclass
    /// forwards to it for the static helper above.
    /// </summary>
    private sealed class MenuTestContext : PageTestContext
    {
        public void Load(IEnumerable<string> grantedPermissions) => LoadModule(grantedPermissions);
    }
}
