// Stand-in for the host's sign-in service: one administrator is always signed in, over HTTP and in
// the components, and holds the permissions in the granted list.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtetor.Galralin.Authorization;

namespace Ixtetor.Galralin.AspNetCore.Components;

public static class AdministratorSignIn
{
    public const string Scheme = "Administrator";

    public static ClaimsPrincipal Principal { get; } =
        new(new ClaimsIdentity([new Claim(ClaimTypes.Name, "admin")], Scheme));

    public static IServiceCollection AddAdministratorSignIn(this IServiceCollection services, IEnumerable<string> grantedPermissions)
    {
        services.AddAuthentication(Scheme).AddScheme<AuthenticationSchemeOptions, AdministratorAuthenticationHandler>(Scheme, null);
        services.AddAuthorization();
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
        services.Configure<GrantedPermissionsOptions>(options => options.Granted.AddRange(grantedPermissions));
        services.AddCascadingAuthenticationState();
        services.AddScoped<AuthenticationStateProvider, AdministratorAuthenticationStateProvider>();
        return services;
    }
}

public class AdministratorAuthenticationHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder) : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(AdministratorSignIn.Principal, Scheme.Name)));
    }
}

public class AdministratorAuthenticationStateProvider : AuthenticationStateProvider
{
    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        return Task.FromResult(new AuthenticationState(AdministratorSignIn.Principal));
    }
}
