/*
 * Tests the rules behind the page jobs by seeding data through the app services, driving the pages
 * with `PageTestContext` helpers and reading the stored result back. Seeding, driving and reading
 * back all use the same container. One test checks that list entries with a missing field are
 * refused and duplicates dropped in the client edit dialog. Another checks that create dialogs
 * with an empty required field store nothing. A third grants only the page permissions and shows
 * that buttons, menu items and the handlers themselves all refuse.
 */
using System.Reflection;
using Ixtetor.Galralin.IdentityServer.ApiResource;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;
using Ixtetor.Galralin.IdentityServer.ApiScope;
using Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;
using Ixtetor.Galralin.IdentityServer.Client;
using Ixtetor.Galralin.IdentityServer.Client.Dtos;
using Ixtetor.Galralin.IdentityServer.IdentityResource;
using Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;
using Ixtetor.Galralin.IdentityServer.Permissions;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

/// <summary>
/// The rules the page jobs rest on: required fields, duplicates and permission gating.
/// </summary>
public class RulesTests : PageTestContext
{
    private IClientAppService Clients => Server<IClientAppService>();

    [Fact]
    public async Task Adding_with_a_missing_field_warns_and_adds_nothing_and_a_duplicate_is_ignored()
    {
        LoadModule();
        // The seeded client already holds one claim and one property, so re-adding them later
        // tests duplicate handling.
        var seeded = await Clients.CreateAsync(new CreateClientDto { ClientId = "web" });
        await Clients.UpdateAsync(seeded.Id, new UpdateClientDto
        {
            Claims = [new ClientClaimDto { Type = "role", Value = "admin" }],
            Properties = [new ClientPropertyDto { Key = "tier", Value = "gold" }]
        });
        Open<ClientManagement>();
        RowAction("web", "Edit");

        // Each step fills only part of a section and clicks that section's `AddNew`. The index
        // counts `AddNew` buttons in page order, so 3, 4, 6 and 7 each address one section. Button
        // 6 is clicked with nothing typed.
        Type("Value", "s3cret");
        Click("AddNew", 3);
        AssertWarned("MissingRequiredField");
        Type("Value", "t1", 1);
        Click("AddNew", 4);
        AssertWarned("MissingRequiredField");
        Click("AddNew", 6);
        AssertWarned("MissingRequiredField");
        Type("Value", "eu", 2);
        Click("AddNew", 7);
        AssertWarned("MissingRequiredField");

        // Each duplicate is followed by a new entry, which shows that the duplicate was handled.
        Type("Type", "role", 1);
        // Same type and value as the seeded claim, so this add must be dropped.
        Type("Value", "admin", 1);
        Click("AddNew", 4);
        Type("Type", "tenant", 1);
        Type("Value", "t1", 1);
        Click("AddNew", 4);
        Type("Key", "tier");
        Type("Value", "gold", 2);
        Click("AddNew", 7);
        Type("Key", "zone");
        Type("Value", "eu", 2);
        Click("AddNew", 7);
        // Waiting for the last entry to render makes sure every add has been handled before
        // saving.
        Page.WaitForAssertion(() => Assert.Contains("zone", Page.Markup));
        Click("Save");

        Page.WaitForAssertion(() => Assert.Contains("SavedSuccessfully", Messages));
        var client = await Clients.GetAsync(seeded.Id);
        // Both lists with refused entries stay empty, while claims and properties hold the seeded
        // pair and the new pair once each, in that order.
        Assert.Empty(client.ClientSecrets!);
        Assert.Empty(client.IdentityProviderRestrictions!);
        Assert.Equal([("role", "admin"), ("tenant", "t1")], client.Claims!.Select(x => (x.Type, x.Value)));
        Assert.Equal([("tier", "gold"), ("zone", "eu")], client.Properties!.Select(x => (x.Key, x.Value)));
    }

    [Fact]
    public async Task A_create_dialog_with_an_empty_required_field_does_not_save()
    {
        LoadModule();
        Open<ClientManagement>();
        Click("CreateANewClient");
        // Only one field is filled, so validation must flag another input and keep the dialog from
        // saving.
        Type("ClientId", "spa");
        Click("Save");
        Page.WaitForAssertion(() => Assert.NotEmpty(Page.FindAll(".mud-input-error")));

        // `Open` disposes the client page first, so the scope page gets its own layout.
        Open<ApiScopesManagement>();
        Click("CreateANewScope");
        Type("DisplayName", "Orders");
        Click("Save");
        Page.WaitForAssertion(() => Assert.NotEmpty(Page.FindAll(".mud-input-error")));

        // Nothing was stored on either page and no success message appeared.
        Assert.Empty((await Clients.GetListAsync(new GetClientListInput())).Items);
        Assert.Empty(await Server<IApiScopeAppService>().GetAllListAsync());
        Assert.DoesNotContain("SavedSuccessfully", Messages);
    }

    [Fact]
    public async Task Without_the_action_grants_there_is_no_create_button_and_the_row_actions_do_nothing()
    {
        // Only the four page permissions are granted, so the pages open while the create, edit and
        // delete actions lack their grants.
        LoadModule([IdentityServerPermissions.Client, IdentityServerPermissions.ApiResource, IdentityServerPermissions.ApiScope, IdentityServerPermissions.IdentityResource]);
        var client = await Clients.CreateAsync(new CreateClientDto { ClientId = "web" });
        await Server<IApiResourceAppService>().CreateAsync(new CreateApiResourceDto { Name = "web" });
        await Server<IApiScopeAppService>().CreateAsync(new CreateApiScopeDto { Name = "web" });
        await Server<IIdentityResourceAppService>().CreateAsync(new CreateIdentityResourceDto { Name = "web" });

        foreach (var (page, create) in new[]
                 {
                     (typeof(ClientManagement), "CreateANewClient"), (typeof(ApiResourcesManagement), "CreateANewResource"),
                     (typeof(ApiScopesManagement), "CreateANewScope"), (typeof(IdentityResourcesManagement), "CreateANewResource")
                 })
        {
            Open(page);
            // The row menu still opens and lists `Edit` and `Delete`, but both are marked
            // disabled.
            var actions = RowMenu("web");
            Assert.Empty(Buttons(create));
            Assert.Equal(["Edit", "Delete"], actions.Select(x => x.TextContent.Trim()));
            Assert.All(actions, x => Assert.Equal("true", x.GetAttribute("aria-disabled")));
        }

        // Checked on the last page opened in the loop, the identity resources page.
        Assert.Empty(Buttons("CreateStandardResources"));

        // The handlers check the grants themselves, whatever reaches them.
        Open<ClientManagement>();
        var clients = Page.FindComponent<ClientManagement>();
        foreach (var handler in new[] { "OpenEditDialogAsync", "DeleteAsync", "OpenPermissionsAsync" })
        {
            var method = typeof(ClientManagement).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)!;
            // The private handlers are called by reflection on the renderer's dispatcher,
            // bypassing the disabled menu. The five-second limit makes a handler that waits, for
            // instance on a dialog, fail the test rather than hang it.
            await clients.InvokeAsync(() => (Task)method.Invoke(clients.Instance, [client])!).WaitAsync(TimeSpan.FromSeconds(5));
        }

        // No handler opened a dialog or deleted the seeded client.
        Assert.Empty(Page.FindAll(".mud-dialog"));
        Assert.Single((await Clients.GetListAsync(new GetClientListInput())).Items);
    }
}
