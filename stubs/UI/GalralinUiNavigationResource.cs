// Stand-in for the Galralin framework's navigation text resource.
namespace Ixtetor.Galralin.UI.Navigation.Localization.Resource;

public class GalralinUiNavigationResource;
