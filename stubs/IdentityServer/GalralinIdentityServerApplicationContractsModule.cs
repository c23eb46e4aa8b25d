// Stand-in for the IdentityServer application contracts module: registers its text resource and the
// in-memory replacement of the IdentityServer application services.
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Galralin.IdentityServer.ApiResource;
using Ixtetor.Galralin.IdentityServer.ApiScope;
using Ixtetor.Galralin.IdentityServer.ClaimType;
using Ixtetor.Galralin.IdentityServer.Client;
using Ixtetor.Galralin.IdentityServer.IdentityResource;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.Localization;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.IdentityServer;

public class GalralinIdentityServerApplicationContractsModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<GalralinLocalizationOptions>(options => options.Resources.Add<GalralinIdentityServerResource>());

        context.Services.AddSingleton<IClientAppService, InMemoryClientAppService>();
        context.Services.AddSingleton<IApiResourceAppService, InMemoryApiResourceAppService>();
        context.Services.AddSingleton<IApiScopeAppService, InMemoryApiScopeAppService>();
        context.Services.AddSingleton<IIdentityResourceAppService, InMemoryIdentityResourceAppService>();
        context.Services.AddSingleton<IIdentityServerClaimTypeAppService, InMemoryIdentityServerClaimTypeAppService>();
    }
}
