// Stand-in for the Galralin framework's Mapperly integration.
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.Mapperly;

public class GalralinMapperlyModule : GalralinModule;

public static class GalralinMapperlyServiceCollectionExtensions
{
    /// <summary>
    /// The plainest registration: the pages map no objects, so there is no mapper to add.
    /// </summary>
    public static IServiceCollection AddMapperlyObjectMapper<TContext>(this IServiceCollection services) => services;
}
