/*
 * Drives the API resource management page through its markup and checks each result against the
 * application service, which also seeds data before the page opens. Each test loads the module
 * first, and buttons, fields and messages are matched by their localization keys, such as Save or
 * SavedSuccessfully. Deleting is checked to wait for a yes in the confirmation.
 */
using Ixtetor.Galralin.IdentityServer.ApiResource;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;
using Ixtetor.Galralin.IdentityServer.ApiScope;
using Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

public class ApiResourcesPageTests : PageTestContext
{
    /// <summary>
    /// An expression-bodied property, so Server is called again on every use, both to seed and to
    /// read back what the page saved.
    /// </summary>
    private IApiResourceAppService Resources => Server<IApiResourceAppService>();

    [Fact]
    public async Task Browse_and_search_on_enter()
    {
        LoadModule();
        await Resources.CreateAsync(new CreateApiResourceDto { Name = "orders", DisplayName = "Order service" });
        await Resources.CreateAsync(new CreateApiResourceDto { Name = "billing" });
        Open<ApiResourcesManagement>();
        // Both seeded rows are listed in the order they were created.
        Page.WaitForAssertion(() => Assert.Equal(["orders", "billing"], Rows));

        // Only the display name Order service contains service, and billing has no display name,
        // so exactly one row should remain.
        Search("service");

        Page.WaitForAssertion(() => Assert.Equal(["orders"], Rows));
    }

    [Fact]
    public async Task Create_with_claims()
    {
        LoadModule();
        Open<ApiResourcesManagement>();

        Click("CreateANewResource");
        Type("Name", "orders");
        Type("AllowedAccessTokenSigningAlgorithms", "RS256");
        // Selecting the role chip is what puts role into the stored UserClaims, checked at the
        // end.
        MoveChip("role");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Equal(["orders"], Rows));
        // Single also proves that Save added exactly one resource.
        var resource = Assert.Single(await Resources.GetAllListAsync());
        // The test never set ShowInDiscoveryDocument or Enabled, so both true values are defaults.
        Assert.Equal(("orders", "RS256", true, true), (resource.Name, resource.AllowedAccessTokenSigningAlgorithms, resource.ShowInDiscoveryDocument, resource.Enabled));
        Assert.Equal(["role"], resource.UserClaims.Select(x => x.Type));
    }

    [Fact]
    public async Task Edit_info_scopes_claims_secrets_and_properties()
    {
        LoadModule();
        await Server<IApiScopeAppService>().CreateAsync(new CreateApiScopeDto { Name = "orders.read" });
        await Server<IApiScopeAppService>().CreateAsync(new CreateApiScopeDto { Name = "orders.write" });
        var seeded = await Resources.CreateAsync(new CreateApiResourceDto { Name = "orders", UserClaims = [new() { Type = "role" }] });
        await Resources.UpdateAsync(seeded.Id, new UpdateApiResourceDto { Enabled = true, UserClaims = [new() { Type = "role" }], Scopes = [new() { Scope = "orders.read" }] });
        Open<ApiResourcesManagement>();

        RowAction("orders", "Edit");
        // Waiting for the seeded role chip ensures the edit dialog has loaded the resource before
        // any field is typed into.
        Page.WaitForAssertion(() => Assert.Single(Chips, "role"));
        Type("DisplayName", "Orders");
        Select("Scopes", "orders.write");
        // Moving role a second time drops it from the selection and email is added, so email
        // should be the only claim left.
        MoveChip("role");
        MoveChip("email");
        Type("Value", "s3cret");
        // Index 1 picks the later of two fields with the same label: here the secret's
        // Description, and below the property's Value.
        Type("Description", "main", 1);
        Click("AddNew");
        Type("Key", "audience");
        Type("Value", "orders", 1);
        // The second AddNew adds the property row; the first one added the secret.
        Click("AddNew", 1);
        Click("Save");

        Page.WaitForAssertion(() => Assert.Contains("SavedSuccessfully", Messages));
        var resource = await Resources.GetAsync(seeded.Id);
        Assert.Equal("Orders", resource.DisplayName);
        // Order() because the test does not fix the order scopes come back in: orders.read is kept
        // from the seed and orders.write is added.
        Assert.Equal(["orders.read", "orders.write"], resource.Scopes.Select(x => x.Scope).Order());
        Assert.Equal(["email"], resource.UserClaims.Select(x => x.Type));
        // SharedSecret was never typed, so it is the default secret type.
        Assert.Equal([("SharedSecret", "s3cret", "main")], resource.Secrets.Select(x => (x.Type, x.Value, x.Description)));
        Assert.Equal([("audience", "orders")], resource.Properties.Select(x => (x.Key, x.Value)));
    }

    [Fact]
    public async Task Delete_only_after_confirmation()
    {
        LoadModule();
        await Resources.CreateAsync(new CreateApiResourceDto { Name = "orders" });
        Open<ApiResourcesManagement>();

        RowAction("orders", "Delete");
        // Cancel answers the confirmation with false, so the resource must still exist.
        Click("Cancel");
        Assert.Single(await Resources.GetAllListAsync());

        RowAction("orders", "Delete");
        // Only Yes confirms, after which both the row and the stored resource are gone.
        Click("Yes");
        Page.WaitForAssertion(() => Assert.Empty(Rows));
        Assert.Empty(await Resources.GetAllListAsync());
    }
}
