/*
 * Tests the API scope management page against the scope service: scopes are seeded through the
 * service, the page is driven by its labels, and the stored scope is read back to check what the
 * dialog saved. Paging is checked against a server total, with ten rows on the first page, and
 * search against the display name.
 */
using Ixtetor.Galralin.IdentityServer.ApiScope;
using Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

public class ApiScopesPageTests : PageTestContext
{
    private IApiScopeAppService Scopes => Server<IApiScopeAppService>();

    /// <summary>
    /// Loads the module itself before creating, so a test that seeds through it needs no LoadModule
    /// of its own; claims are given by type name.
    /// </summary>
    private async Task<ApiScopeWithDetailsDto> SeedAsync(string name, params string[] claims)
    {
        LoadModule();
        return await Scopes.CreateAsync(new CreateApiScopeDto
        {
            Name = name,
            UserClaims = claims.Select(x => new ApiScopeClaimDto { Type = x }).ToList()
        });
    }

    [Fact]
    public async Task Browse_pages_from_the_server_and_search_on_enter()
    {
        LoadModule();
        // Eleven numbered scopes plus payments make twelve, two more than the ten rows the first
        // page shows.
        for (var i = 1; i <= 11; i++)
        {
            await Scopes.CreateAsync(new CreateApiScopeDto { Name = $"scope-{i:00}" });
        }

        await Scopes.CreateAsync(new CreateApiScopeDto { Name = "payments", DisplayName = "Orders and payments" });
        Open<ApiScopesManagement>();

        Page.WaitForAssertion(() => Assert.Equal(10, Rows.Count));
        // The pager reports 12 while only ten rows are loaded, so the total comes from the server.
        Assert.Contains("1-10 of 12", Page.Markup);

        // Upper-case ORDERS still finds the display name Orders and payments, so the search
        // ignores case; none of the numbered names contain it.
        Search("ORDERS");
        Page.WaitForAssertion(() => Assert.Equal(["payments"], Rows));
    }

    [Fact]
    public async Task Create_with_claims()
    {
        LoadModule();
        Open<ApiScopesManagement>();

        Click("CreateANewScope");
        Type("Name", "orders");
        Type("DisplayName", "Orders");
        MoveChip("email");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Equal(["orders"], Rows));
        var scope = Assert.Single(await Scopes.GetAllListAsync());
        // Enabled was never set on the form, so true is its default.
        Assert.Equal(("orders", "Orders", true), (scope.Name, scope.DisplayName, scope.Enabled));
        Assert.Equal(["email"], scope.UserClaims.Select(x => x.Type));
        Assert.Contains("SavedSuccessfully", Messages);
    }

    [Fact]
    public async Task Edit_info_claims_and_properties()
    {
        var seeded = await SeedAsync("orders", "email");
        Open<ApiScopesManagement>();

        RowAction("orders", "Edit");
        // Waits for the seeded email chip so the dialog has loaded before anything is typed.
        Page.WaitForAssertion(() => Assert.Single(Chips, "email"));
        Type("DisplayName", "Orders");
        Check("Required");
        // The first move drops email from the selection and the second adds name, leaving name as
        // the only claim.
        MoveChip("email");
        MoveChip("name");
        Type("Key", "audience");
        Type("Value", "orders-api");
        // AddNew turns the typed key and value into the property row checked at the end.
        Click("AddNew");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Contains("SavedSuccessfully", Messages));
        var scope = await Scopes.GetAsync(seeded.Id);
        Assert.Equal(("Orders", true), (scope.DisplayName, scope.Required));
        Assert.Equal(["name"], scope.UserClaims.Select(x => x.Type));
        Assert.Equal([("audience", "orders-api")], scope.Properties.Select(x => (x.Key, x.Value)));
    }

    [Fact]
    public async Task Delete_only_after_confirmation()
    {
        await SeedAsync("orders");
        Open<ApiScopesManagement>();

        RowAction("orders", "Delete");
        // Cancel leaves the scope in place; only Yes deletes it.
        Click("Cancel");
        Assert.Single(await Scopes.GetAllListAsync());

        RowAction("orders", "Delete");
        Click("Yes");
        Page.WaitForAssertion(() => Assert.Empty(Rows));
        Assert.Empty(await Scopes.GetAllListAsync());
    }
}
