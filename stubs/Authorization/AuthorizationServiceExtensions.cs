// Stand-in for the Galralin framework's IsGrantedAsync: asks the permission policy for the signed-in administrator.
using Ixtetor.Galralin.AspNetCore.Components;

namespace Microsoft.AspNetCore.Authorization;

public static class GalralinAuthorizationServiceExtensions
{
    public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string name)
    {
        return (await authorizationService.AuthorizeAsync(AdministratorSignIn.Principal, name)).Succeeded;
    }
}
