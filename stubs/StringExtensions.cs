// Stand-in for the Galralin framework's string extensions.
namespace Ixtetor.Galralin;

public static class GalralinStringExtensions
{
    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);
}
