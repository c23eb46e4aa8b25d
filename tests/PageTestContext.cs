using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MudBlazor;
using Ixtetor.Galralin.AspNetCore.Components;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Ixtetor.Galralin.IdentityServer.Permissions;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

/// <summary>
/// Joins the module the way the example host does: the administrator sign-in with a granted list,
/// then the module loader; pages render inside the stand-in theme's layout and are driven as a user
/// drives them.
/// </summary>
public abstract class PageTestContext : BunitContext, IAsyncLifetime
{
    protected IRenderedComponent<MainLayout> Page { get; private set; } = default!;

    // MudBlazor's services can only be disposed asynchronously.
    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    protected IReadOnlyList<GalralinModule> LoadModule(IEnumerable<string>? grantedPermissions = null)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // bUnit's placeholders would stand in front of the sign-in's authorization service.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<AuthenticationStateProvider>();
        Services.AddAdministratorSignIn(grantedPermissions ?? IdentityServerPermissions.All);
        return Services.AddGalralinModule<GalralinIdentityServerBlazorMudBlazorModule>();
    }

    protected T Server<T>() where T : notnull => Services.GetRequiredService<T>();

    protected void Open<TPage>() where TPage : IComponent => Open(typeof(TPage));

    protected void Open(Type pageType)
    {
        // One layout at a time, as in a browser: its MudBlazor providers may only be there once.
        DisposeComponentsAsync().GetAwaiter().GetResult();
        Page = Render<MainLayout>(parameters => parameters.Add(x => x.Body, builder =>
        {
            builder.OpenComponent(0, pageType);
            builder.CloseComponent();
        }));
    }

    /// <summary>
    /// The page table's rows, each with the text of its first column after the actions.
    /// </summary>
    private IEnumerable<(IElement Row, string Name)> TableRows =>
        Page.FindAll(".mud-main-content .mud-table-body tr").Select(row => (row, row.Children[1].TextContent.Trim()));

    protected IReadOnlyList<string> Rows => TableRows.Select(x => x.Name).ToList();

    protected IEnumerable<string> Messages => Server<ISnackbar>().ShownSnackbars.Select(x => x.Message ?? string.Empty);

    /// <summary>
    /// Checks that the warning is shown, then dismisses the messages so that the next one shows too.
    /// </summary>
    protected void AssertWarned(string message)
    {
        Page.WaitForAssertion(() => Assert.Contains(message, Messages));
        Server<ISnackbar>().Clear();
    }

    protected IEnumerable<IElement> Buttons(string text) => Page.FindAll("button").Where(x => x.TextContent.Trim() == text);

    /// <summary>
    /// Waits until the page shows what is looked for, since handlers and dialogs finish asynchronously.
    /// </summary>
    protected T Wait<T>(Func<T> find)
    {
        T found = default!;
        Page.WaitForAssertion(() => found = find());
        return found;
    }

    protected void Click(string text, int index = 0) => Wait(() => Buttons(text).ElementAt(index)).Click();

    /// <summary>
    /// Types into the text field with that label (or placeholder); index picks among fields of one label.
    /// </summary>
    protected IElement Type(string label, string text, int index = 0)
    {
        var input = Wait(() =>
        {
            var labels = Page.FindAll("label.mud-input-label").Where(x => x.TextContent.Trim() == label).ToList();
            return labels.Count > 0 ? Page.Find($"#{labels[index].GetAttribute("for")}") : Page.Find($"input[placeholder='{label}']");
        });
        if (input.HasAttribute("blazor:oninput"))
        {
            input.Input(text);
        }
        else
        {
            input.Change(text);
        }

        return input;
    }

    protected void Search(string text) => Type("Search", text).KeyUp(Key.Enter);

    protected void Select(string label, string item)
    {
        Wait(() => Page.FindAll("label.mud-input-label").Single(x => x.TextContent.Trim() == label)).Closest(".mud-input-control")!.MouseDown();
        Wait(() => Page.FindAll(".mud-list-item").Single(x => x.TextContent.Trim() == item)).Click();
    }

    protected void Check(string label) =>
        Wait(() => Page.FindAll("label.mud-checkbox").Single(x => x.TextContent.Trim() == label)).QuerySelector("input")!.Change(true);

    /// <summary>
    /// Clicks a chip's close button, which moves it to the other group.
    /// </summary>
    protected void MoveChip(string text) =>
        Wait(() => Page.FindAll(".mud-chip").Single(x => x.TextContent.Trim() == text)).QuerySelector(".mud-chip-close-button")!.Click();

    protected IEnumerable<string> Chips => Page.FindAll(".mud-chip").Select(x => x.TextContent.Trim());

    /// <summary>
    /// Opens the row's action menu and returns its items.
    /// </summary>
    protected IReadOnlyList<IElement> RowMenu(string row)
    {
        Wait(() => TableRows.First(x => x.Name == row).Row).QuerySelector("button")!.Click();
        return Wait(() =>
        {
            var items = Page.FindAll("[role=menuitem]");
            Assert.NotEmpty(items);
            return items;
        });
    }

    protected void RowAction(string row, string action) => RowMenu(row).Single(x => x.TextContent.Trim() == action).Click();
}
