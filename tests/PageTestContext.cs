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

    /// <summary>
    /// Finds the element and acts on it in one try, so that a render in between, which replaces its
    /// event handlers, makes it try again instead of failing.
    /// </summary>
    private void WhenShown(Func<IElement> find, Action<IElement> act) => Page.WaitForAssertion(() => act(find()));

    protected void Click(string text, int index = 0) => WhenShown(() => Buttons(text).ElementAt(index), x => x.Click());

    /// <summary>
    /// The text field with that label (or placeholder); index picks among fields of one label.
    /// </summary>
    private IElement Field(string label, int index)
    {
        var labels = Page.FindAll("label.mud-input-label").Where(x => x.TextContent.Trim() == label).ToList();
        return labels.Count > 0 ? Page.Find($"#{labels[index].GetAttribute("for")}") : Page.Find($"input[placeholder='{label}']");
    }

    protected void Type(string label, string text, int index = 0) => WhenShown(() => Field(label, index), input =>
    {
        if (input.HasAttribute("blazor:oninput"))
        {
            input.Input(text);
        }
        else
        {
            input.Change(text);
        }
    });

    protected void Search(string text)
    {
        Type("Search", text);
        WhenShown(() => Field("Search", 0), x => x.KeyUp(Key.Enter));
    }

    protected void Select(string label, string item)
    {
        WhenShown(() => Page.FindAll("label.mud-input-label").Single(x => x.TextContent.Trim() == label).Closest(".mud-input-control")!, x => x.MouseDown());
        WhenShown(() => Page.FindAll(".mud-list-item").Single(x => x.TextContent.Trim() == item), x => x.Click());
    }

    protected void Check(string label) =>
        WhenShown(() => Page.FindAll("label.mud-checkbox").Single(x => x.TextContent.Trim() == label).QuerySelector("input")!, x => x.Change(true));

    /// <summary>
    /// Clicks a chip's close button, which moves it to the other group.
    /// </summary>
    protected void MoveChip(string text) =>
        WhenShown(() => Page.FindAll(".mud-chip").Single(x => x.TextContent.Trim() == text).QuerySelector(".mud-chip-close-button")!, x => x.Click());

    protected IEnumerable<string> Chips => Page.FindAll(".mud-chip").Select(x => x.TextContent.Trim());

    /// <summary>
    /// Opens the row's action menu and returns its items.
    /// </summary>
    protected IReadOnlyList<IElement> RowMenu(string row)
    {
        WhenShown(() => TableRows.First(x => x.Name == row).Row.QuerySelector("button")!, x => x.Click());
        return Wait(() =>
        {
            var items = Page.FindAll("[role=menuitem]");
            Assert.NotEmpty(items);
            return items;
        });
    }

    protected void RowAction(string row, string action)
    {
        RowMenu(row);
        WhenShown(() => Page.FindAll("[role=menuitem]").Single(x => x.TextContent.Trim() == action), x => x.Click());
    }
}
