// Stand-in for the Galralin framework's permission system: every permission is an authorization
// policy of the same name, granted to the signed-in user when it is in the granted list.
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Ixtetor.Galralin.Authorization;

public class GrantedPermissionsOptions
{
    public List<string> Granted { get; } = [];
}

public class PermissionRequirement(string name) : IAuthorizationRequirement
{
    public string Name { get; } = name;
}

public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
{
    public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        return await base.GetPolicyAsync(policyName)
               ?? new AuthorizationPolicyBuilder().AddRequirements(new PermissionRequirement(policyName)).Build();
    }
}

public class PermissionHandler(IOptions<GrantedPermissionsOptions> options) : AuthorizationHandler<PermissionRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        if (context.User.Identity?.IsAuthenticated == true && options.Value.Granted.Contains(requirement.Name))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
