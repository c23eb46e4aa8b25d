// Stand-in for the Galralin framework's shared interface text resource.
namespace Localization.Resources.GalralinUi;

public class GalralinUiResource;
