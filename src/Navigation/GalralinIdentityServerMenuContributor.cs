/*
 * Acts only on the main menu: it checks each of the four pages' permissions in order, turns the
 * granted ones into items of an Identity Server group, and stops when none is granted. Only after
 * that is the Administration group found or created, so this code never adds an empty group. The
 * localizers and the authorization service are taken from the context's service provider on each
 * call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.IdentityServer.Permissions;
using Ixtetor.Galralin.UI.Navigation;
using Ixtetor.Galralin.UI.Navigation.Localization.Resource;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Navigation;

/// <summary>
/// Puts Identity Server under Administration in the main menu, with one item for each page whose
/// permission is granted.
/// </summary>
public class GalralinIdentityServerMenuContributor : IMenuContributor
{
    public async Task ConfigureMenuAsync(MenuConfigurationContext context)
    {
        if (context.Menu.Name != StandardMenus.Main)
        {
            return;
        }

        var l = context.ServiceProvider.GetRequiredService<IStringLocalizer<GalralinIdentityServerResource>>();
        var authorizationService = context.ServiceProvider.GetRequiredService<IAuthorizationService>();

        var identityServer = new ApplicationMenuItem("IdentityServer", l["Menu:IdentityServer"], icon: Icons.Material.Filled.Security);
        (string Name, string Url, string Permission)[] pages =
        [
            ("Clients", "/identityserver/clients", IdentityServerPermissions.Client),
            ("ApiResources", "/identityserver/api-resources", IdentityServerPermissions.ApiResource),
            ("ApiScopes", "/identityserver/api-scopes", IdentityServerPermissions.ApiScope),
            ("IdentityResources", "/identityserver/identity-resources", IdentityServerPermissions.IdentityResource)
        ];
        foreach (var page in pages)
        {
            // Checks run one after another in the array's order, which is also the order of the
            // items in the menu.
            if (await authorizationService.IsGrantedAsync(page.Permission))
            {
                // For the Clients page this gives the name IdentityServer.Clients and the text of
                // the localizer key Clients.
                identityServer.Items.Add(new ApplicationMenuItem($"IdentityServer.{page.Name}", l[page.Name], page.Url));
            }
        }

        if (identityServer.Items.Count == 0)
        {
            return;
        }

        // Only the first top-level item named Administration is reused; when there is none, a new
        // one is created and appended at the end of the menu.
        var administration = context.Menu.Items.FirstOrDefault(x => x.Name == "Administration");
        if (administration is null)
        {
            var lUiNavigation = context.ServiceProvider.GetRequiredService<IStringLocalizer<GalralinUiNavigationResource>>();
            administration = new ApplicationMenuItem("Administration", lUiNavigation["Menu:Administration"], icon: Icons.Material.Filled.AdminPanelSettings);
            context.Menu.Items.Add(administration);
        }

        administration.Items.Add(identityServer);
    }
}
