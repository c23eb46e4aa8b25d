// Stand-in for the IdentityServer module's permission names.
namespace Ixtetor.Galralin.IdentityServer.Permissions;

public static class IdentityServerPermissions
{
    public const string Client = "IdentityServer.Client";
    public const string ApiResource = "IdentityServer.ApiResource";
    public const string ApiScope = "IdentityServer.ApiScope";
    public const string IdentityResource = "IdentityServer.IdentityResource";

    public static IReadOnlyList<string> All { get; } =
    [
        .. WithActions(Client, "ManagePermissions"),
        .. WithActions(ApiResource),
        .. WithActions(ApiScope),
        .. WithActions(IdentityResource)
    ];

    private static IEnumerable<string> WithActions(string page, params string[] moreActions)
    {
        return new[] { "Create", "Update", "Delete" }.Concat(moreActions).Select(action => $"{page}.{action}").Prepend(page);
    }
}
