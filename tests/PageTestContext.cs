using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Ixtetor.Galralin.AspNetCore.Components;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.Layout;
using Ixtetor.Galralin.IdentityServer.Permissions;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Tests;

/// <summary>
/// Joins the module the way the example host does: the administrator sign-in with a granted list,
/// then the module loader; pages render inside the stand-in theme's layout.
/// </summary>
public abstract class PageTestContext : BunitContext
{
    protected IReadOnlyList<GalralinModule> LoadModule(IEnumerable<string>? grantedPermissions = null)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // bUnit's placeholders would stand in front of the sign-in's authorization service.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<AuthenticationStateProvider>();
        Services.AddAdministratorSignIn(grantedPermissions ?? IdentityServerPermissions.All);
        return Services.AddGalralinModule<GalralinIdentityServerBlazorMudBlazorModule>();
    }

    protected IRenderedComponent<MainLayout> RenderPage<TPage>(IEnumerable<string>? grantedPermissions = null)
        where TPage : IComponent
    {
        LoadModule(grantedPermissions);
        return Render<MainLayout>(parameters => parameters.Add(x => x.Body, builder =>
        {
            builder.OpenComponent<TPage>(0);
            builder.CloseComponent();
        }));
    }
}
