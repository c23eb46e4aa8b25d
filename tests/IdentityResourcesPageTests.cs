/*
 * Tests the identity resource management page against the identity resource service: resources are
 * seeded through the service, the page is driven by its labels, and what was saved is read back.
 * Besides browse, create, edit and delete, it checks that creating the standard resources asks
 * first, adds the missing ones and leaves an existing one unchanged.
 */
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;
using Ixtetor.Galralin.IdentityServer.IdentityResource;
using Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

public class IdentityResourcesPageTests : PageTestContext
{
    private IIdentityResourceAppService Resources => Server<IIdentityResourceAppService>();

    /// <summary>
    /// Unlike the API scope tests' seed, this one does not load the module, so each test calls
    /// LoadModule before it.
    /// </summary>
    private async Task<IdentityResourceWithDetailsDto> SeedAsync(string name, string? displayName = null, params string[] claims)
    {
        return await Resources.CreateAsync(new CreateIdentityResourceDto
        {
            Name = name,
            DisplayName = displayName,
            UserClaims = claims.Select(x => new IdentityResourceClaimDto { Type = x }).ToList()
        });
    }

    [Fact]
    public async Task Browse_and_search_on_enter()
    {
        LoadModule();
        await SeedAsync("profile", "User profile");
        await SeedAsync("email", "Your email address");
        Open<IdentityResourcesManagement>();
        // Both seeded rows are listed in creation order.
        Page.WaitForAssertion(() => Assert.Equal(["profile", "email"], Rows));

        // EMAIL ADDRESS matches the display name Your email address regardless of case; User
        // profile does not contain it.
        Search("EMAIL ADDRESS");

        Page.WaitForAssertion(() => Assert.Equal(["email"], Rows));
    }

    [Fact]
    public async Task Create_with_claims()
    {
        LoadModule();
        Open<IdentityResourcesManagement>();

        Click("CreateANewResource");
        Type("Name", "email");
        MoveChip("email");
        // Both claims are selected and are stored in the order they were picked.
        MoveChip("email_verified");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Equal(["email"], Rows));
        var resource = Assert.Single(await Resources.GetAllListAsync());
        Assert.Equal(["email", "email_verified"], resource.UserClaims.Select(x => x.Type));
        // ShowInDiscoveryDocument was never set on the form, so true is its default.
        Assert.True(resource.ShowInDiscoveryDocument);
    }

    [Fact]
    public async Task Edit_info_claims_and_properties()
    {
        LoadModule();
        var seeded = await SeedAsync("email", null, "email");
        Open<IdentityResourcesManagement>();

        RowAction("email", "Edit");
        // Waits for the seeded email chip, which shows the dialog has loaded the resource.
        Page.WaitForAssertion(() => Assert.Single(Chips, "email"));
        Type("DisplayName", "Email");
        Check("Emphasize");
        // Only email_verified is moved, so email stays and both are stored.
        MoveChip("email_verified");
        Type("Key", "order");
        Type("Value", "2");
        // AddNew turns the typed key order and value 2 into the property row.
        Click("AddNew");
        Click("Save");

        Page.WaitForAssertion(() => Assert.Contains("SavedSuccessfully", Messages));
        var resource = await Resources.GetAsync(seeded.Id);
        // The name was not edited and must still be email.
        Assert.Equal(("email", "Email", true), (resource.Name, resource.DisplayName, resource.Emphasize));
        Assert.Equal(["email", "email_verified"], resource.UserClaims.Select(x => x.Type));
        Assert.Equal([("order", "2")], resource.Properties.Select(x => (x.Key, x.Value)));
    }

    [Fact]
    public async Task Delete_only_after_confirmation()
    {
        LoadModule();
        await SeedAsync("email");
        Open<IdentityResourcesManagement>();

        RowAction("email", "Delete");
        Click("Cancel");
        Assert.Single(await Resources.GetAllListAsync());

        RowAction("email", "Delete");
        Click("Yes");
        Page.WaitForAssertion(() => Assert.Empty(Rows));
        Assert.Empty(await Resources.GetAllListAsync());
    }

    [Fact]
    public async Task Create_the_standard_resources_after_confirmation()
    {
        LoadModule();
        await SeedAsync("email", "Mail");
        Open<IdentityResourcesManagement>();

        Click("CreateStandardResources");
        // Cancel closes the confirmation and nothing is created, so the seeded email stays the
        // only resource.
        Click("Cancel");
        Page.WaitForAssertion(() => Assert.Empty(Page.FindAll(".mud-dialog")));
        Assert.Single(await Resources.GetAllListAsync());

        Click("CreateStandardResources");
        Click("Yes");

        // openid, profile, address and phone are listed after the existing email, which appears
        // only once.
        Page.WaitForAssertion(() => Assert.Equal(["email", "openid", "profile", "address", "phone"], Rows));
        Assert.Contains("CreatedStandardIdentityResourcesSuccessfully", Messages);
        var resources = await Resources.GetAllListAsync();
        // The seeded display name Mail survives, so an existing resource is skipped rather than
        // overwritten.
        Assert.Equal("Mail", resources.Single(x => x.Name == "email").DisplayName);
        // openid is created carrying the sub claim.
        Assert.Equal(["sub"], resources.Single(x => x.Name == "openid").UserClaims.Select(x => x.Type));
    }
}
