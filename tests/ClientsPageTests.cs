/*
 * Tests the client management page against the client service, seeding identity resources, API
 * resources and clients through the services, driving the page by its labels and reading the
 * stored client back. It covers server paging and search, a create with URIs, a secret and scopes,
 * an edit across every tab that must keep untouched values, delete after confirmation, and
 * permissions granted to one client. In the dialog an API resource is picked by display name and
 * stands for its scopes, so stored allowed scopes are checked as scope names.
 */
using Ixtetor.Galralin.IdentityServer.ApiResource;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;
using Ixtetor.Galralin.IdentityServer.Client;
using Ixtetor.Galralin.IdentityServer.Client.Dtos;
using Ixtetor.Galralin.IdentityServer.IdentityResource;
using Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

public class ClientsPageTests : PageTestContext
{
    private IClientAppService Clients => Server<IClientAppService>();

    /// <summary>
    /// Identity resources openid and profile; API resources Orders (orders.read, orders.write) and
    /// Billing (billing).
    /// </summary>
    private async Task SeedResourcesAsync()
    {
        // Loads the module, so SeedClientAsync, which does not, must run after this.
        LoadModule();
        await Server<IIdentityResourceAppService>().CreateAsync(new CreateIdentityResourceDto { Name = "openid" });
        await Server<IIdentityResourceAppService>().CreateAsync(new CreateIdentityResourceDto { Name = "profile" });
        var apiResources = Server<IApiResourceAppService>();
        foreach (var (name, scopes) in new[] { ("Orders", new[] { "orders.read", "orders.write" }), ("Billing", ["billing"]) })
        {
            // The resource name is the lower-case form, while the display name keeps the case the
            // chips show, such as Orders.
            var resource = await apiResources.CreateAsync(new CreateApiResourceDto { Name = name.ToLowerInvariant(), DisplayName = name });
            // The scopes are set by an update after the create, with the display name given again.
            await apiResources.UpdateAsync(resource.Id, new UpdateApiResourceDto { DisplayName = name, Scopes = scopes.Select(x => new ApiResourceScopeDto { Scope = x }).ToList() });
        }
    }

    [Fact]
    public async Task Browse_pages_from_the_server_and_search_on_enter()
    {
        LoadModule();
        // Twelve clients: the first page takes ten, and the next page holds client-11 and spa.
        for (var i = 1; i <= 11; i++)
        {
            await Clients.CreateAsync(new CreateClientDto { ClientId = $"client-{i:00}" });
        }

        await Clients.CreateAsync(new CreateClientDto { ClientId = "spa", ClientName = "Shop App" });
        Open<ClientManagement>();
        Page.WaitForAssertion(() => Assert.Equal(10, Rows.Count));

        // The second page shows the remaining two in creation order.
        Page.Find("button[aria-label='Next page']").Click();
        Page.WaitForAssertion(() => Assert.Equal(["client-11", "spa"], Rows));

        // Lower-case shop matches the client name Shop App, so the search ignores case.
        Search("shop");
        Page.WaitForAssertion(() => Assert.Equal(["spa"], Rows));
    }

    [Fact]
    public async Task Create_with_uris_secrets_identity_resources_and_api_resources()
    {
        await SeedResourcesAsync();
        Open<ClientManagement>();

        Click("CreateANewClient");
        Type("ClientId", "spa");
        Type("ClientName", "Shop");
        // CallbackUrl and LogoutUrl become the redirect and post-logout redirect URIs asserted
        // below.
        Type("CallbackUrl", "https://shop/callback");
        Type("LogoutUrl", "https://shop/signed-out");
        Type("Value", "s3cret");
        // Index 1 picks the later of two Description fields, the secret's; AddNew then adds the
        // secret row.
        Type("Description", "main", 1);
        Click("AddNew");
        // openid is picked by identity resource name and Orders by API resource display name; the
        // stored scopes then hold openid plus both Orders scopes.
        MoveChip("openid");
        MoveChip("Orders");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Equal(["spa"], Rows));
        // Single proves the save created exactly one client.
        var client = Assert.Single((await Clients.GetListAsync(new GetClientListInput())).Items);
        Assert.Equal(("spa", "Shop"), (client.ClientId, client.ClientName));
        Assert.Equal(["https://shop/callback"], client.RedirectUris!.Select(x => x.RedirectUri));
        Assert.Equal(["https://shop/signed-out"], client.PostLogoutRedirectUris!.Select(x => x.PostLogoutRedirectUri));
        // The identity scope comes first, then the Orders API resource expands into orders.read
        // and orders.write.
        Assert.Equal(["openid", "orders.read", "orders.write"], client.AllowedScopes!.Select(x => x.Scope));
        // SharedSecret was never typed, so it is the default secret type.
        Assert.Equal([("SharedSecret", "s3cret", "main")], client.ClientSecrets!.Select(x => (x.Type, x.Value, x.Description)));
        Assert.Contains("SavedSuccessfully", Messages);
    }

    /// <summary>
    /// Creates a bare client and fills every tab with one update, so the edit test can check that
    /// each value survives a save; it does not load the module.
    /// </summary>
    private async Task<ClientWithDetailsDto> SeedClientAsync()
    {
        var client = await Clients.CreateAsync(new CreateClientDto { ClientId = "web" });
        // Scopes hold orders.read but not orders.write, so Orders counts as selected while holding
        // only one of its two scopes.
        return await Clients.UpdateAsync(client.Id, new UpdateClientDto
        {
            ClientName = "Web",
            AccessTokenLifetime = 3600,
            ConsentLifetime = 60,
            AllowOfflineAccess = true,
            ClientSecrets = [new ClientSecretDto { Type = "SharedSecret", Value = "v1", Description = "d1" }],
            Claims = [new ClientClaimDto { Type = "role", Value = "admin" }],
            Properties = [new ClientPropertyDto { Key = "tier", Value = "gold" }],
            AllowedGrantTypes = ["client_credentials"],
            IdentityProviderRestrictions = ["Google"],
            Scopes = ["openid", "orders.read"],
            AllowedCorsOrigins = ["https://web"],
            RedirectUris = ["https://web/callback"],
            PostLogoutRedirectUris = ["https://web/signed-out"]
        });
    }

    [Fact]
    public async Task Edit_loads_every_tab_from_the_server_and_saves_it_all_back()
    {
        await SeedResourcesAsync();
        var seeded = await SeedClientAsync();
        Open<ClientManagement>();

        RowAction("web", "Edit");
        // The allowed scopes split into identity resources and API resources.
        Page.WaitForAssertion(() => Assert.Equal(["openid", "Orders"], Page.FindAll(".mud-chip-color-primary").Select(x => x.TextContent.Trim())));
        // Edits begin only after the chips show the loaded scopes: openid, and Orders because
        // orders.read belongs to it.
        Type("ClientName", "Web shop");
        // Typing a URI and pressing AddNew adds a second redirect URI beside the seeded one.
        Type("Uri", "https://web/callback-2");
        Click("AddNew");
        // Labels repeat across the tabs, so the index picks which Type, Value or AddNew is meant:
        // 4 for the claim row and 5 for the grant type row.
        Type("Type", "tenant", 1);
        Type("Value", "t1", 1);
        Click("AddNew", 4);
        // Custom lets a free grant type name be typed; delegation is stored after
        // client_credentials.
        Select("GrantType", "Custom");
        Type("CustomGrantType", "delegation");
        Click("AddNew", 5);
        // Billing adds its single scope, billing, and profile adds an identity scope; Orders stays
        // selected without adding orders.write.
        MoveChip("Billing");
        MoveChip("profile");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Contains("SavedSuccessfully", Messages));
        var client = await Clients.GetAsync(seeded.Id);
        // Lifetimes, offline access, CORS origins, secrets, properties and the provider
        // restriction were not touched on the page, so these asserts show the save kept them
        // unchanged.
        Assert.Equal(("Web shop", 3600, 60, true), (client.ClientName, client.AccessTokenLifetime, client.ConsentLifetime, client.AllowOfflineAccess));
        Assert.Equal(["https://web/callback", "https://web/callback-2"], client.RedirectUris!.Select(x => x.RedirectUri));
        Assert.Equal(["https://web/signed-out"], client.PostLogoutRedirectUris!.Select(x => x.PostLogoutRedirectUri));
        Assert.Equal(["https://web"], client.AllowedCorsOrigins!.Select(x => x.Origin));
        Assert.Equal([("SharedSecret", "v1", "d1")], client.ClientSecrets!.Select(x => (x.Type, x.Value, x.Description)));
        Assert.Equal([("role", "admin"), ("tenant", "t1")], client.Claims!.Select(x => (x.Type, x.Value)));
        Assert.Equal([("tier", "gold")], client.Properties!.Select(x => (x.Key, x.Value)));
        Assert.Equal(["client_credentials", "delegation"], client.AllowedGrantTypes!.Select(x => x.GrantType));
        Assert.Equal(["Google"], client.IdentityProviderRestrictions!.Select(x => x.Provider));
        // Identity scopes come first, then API scopes; orders.write is absent because only
        // orders.read was held before the edit.
        Assert.Equal(["openid", "profile", "orders.read", "billing"], client.AllowedScopes!.Select(x => x.Scope));
    }

    [Fact]
    public async Task Delete_only_after_confirmation()
    {
        LoadModule();
        await Clients.CreateAsync(new CreateClientDto { ClientId = "web" });
        Open<ClientManagement>();

        RowAction("web", "Delete");
        // Cancel keeps the client; only Yes deletes it.
        Click("Cancel");
        Assert.Single((await Clients.GetListAsync(new GetClientListInput())).Items);

        RowAction("web", "Delete");
        Click("Yes");
        Page.WaitForAssertion(() => Assert.Empty(Rows));
        Assert.Empty((await Clients.GetListAsync(new GetClientListInput())).Items);
    }

    [Fact]
    public async Task Permissions_are_granted_to_the_client_alone()
    {
        LoadModule();
        // Both clients share the name Shop, so shop-mobile staying ungranted shows the grant is
        // tied to the client itself, not to its name.
        await Clients.CreateAsync(new CreateClientDto { ClientId = "shop-web", ClientName = "Shop" });
        await Clients.CreateAsync(new CreateClientDto { ClientId = "shop-mobile", ClientName = "Shop" });
        Open<ClientManagement>();
        // Waits for the checkbox labelled IdentityServer.Client.Create, the Client permission with
        // its Create action, and reads it as checked when it holds a mud-checkbox-true element.
        bool Granted() => Wait(() => Page.FindAll("label.mud-checkbox").Single(x => x.TextContent.Trim() == "IdentityServer.Client.Create"))
            .QuerySelector(".mud-checkbox-true") is not null;

        RowAction("shop-web", "Permissions");
        Check("IdentityServer.Client.Create");
        Click("Save");
        // Reopening only after the dialog has closed, so the check below reads the saved grant.
        Page.WaitForAssertion(() => Assert.Empty(Page.FindAll(".mud-dialog")));

        RowAction("shop-web", "Permissions");
        Assert.True(Granted());
        // Cancel closes this dialog before shop-mobile's is opened.
        Click("Cancel");
        Page.WaitForAssertion(() => Assert.Empty(Page.FindAll(".mud-dialog")));
        RowAction("shop-mobile", "Permissions");
        Assert.False(Granted());
    }
}
