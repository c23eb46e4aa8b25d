/*
 * Builds a web host that serves the App component with interactive server rendering, adds the
 * administrator sign-in and the IdentityServer MudBlazor module, and also routes pages from the
 * assemblies listed in GalralinRouterOptions.
 */
using Microsoft.Extensions.Options;
using Ixtetor.Galralin.AspNetCore.Components;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.Routing;
using Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor;
using Ixtetor.Galralin.IdentityServer.Example.Components;
using Ixtetor.Galralin.Modularity;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// A missing GrantedPermissions section yields an empty array instead of null.
builder.Services.AddAdministratorSignIn(builder.Configuration.GetSection("GrantedPermissions").Get<string[]>() ?? []);
builder.Services.AddGalralinModule<GalralinIdentityServerBlazorMudBlazorModule>();

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies([.. app.Services.GetRequiredService<IOptions<GalralinRouterOptions>>().Value.AdditionalAssemblies]);

app.Run();
