// Stand-in for the IdentityServer module's text resource.
namespace Ixtetor.Galralin.IdentityServer.Localization;

public class GalralinIdentityServerResource;
