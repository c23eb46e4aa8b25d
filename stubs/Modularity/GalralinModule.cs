// Stand-in for the Galralin framework's module system: modules, [DependsOn] and the loader the host calls.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.Galralin.Modularity;

[AttributeUsage(AttributeTargets.Class)]
public class DependsOnAttribute(params Type[] dependedTypes) : Attribute
{
    public Type[] DependedTypes { get; } = dependedTypes;
}

public class ServiceConfigurationContext(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}

public abstract class GalralinModule
{
    internal ServiceConfigurationContext? Context { get; set; }

    public virtual void ConfigureServices(ServiceConfigurationContext context)
    {
    }

    public virtual void PostConfigureServices(ServiceConfigurationContext context)
    {
    }

    protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
    {
        Context!.Services.Configure(configureOptions);
    }
}

public static class GalralinModuleLoader
{
    /// <summary>
    /// Loads the startup module and every module along its [DependsOn] chain, dependencies first and
    /// each once: all ConfigureServices run, then all PostConfigureServices. Returns them in that order.
    /// </summary>
    public static IReadOnlyList<GalralinModule> AddGalralinModule<TStartupModule>(this IServiceCollection services)
        where TStartupModule : GalralinModule
    {
        var moduleTypes = new List<Type>();
        AddWithDependencies(typeof(TStartupModule), moduleTypes);

        var context = new ServiceConfigurationContext(services);
        var modules = moduleTypes.Select(type => (GalralinModule)Activator.CreateInstance(type)!).ToList();
        foreach (var module in modules)
        {
            module.Context = context;
            module.ConfigureServices(context);
        }

        foreach (var module in modules)
        {
            module.PostConfigureServices(context);
        }

        return modules;
    }

    private static void AddWithDependencies(Type moduleType, List<Type> moduleTypes)
    {
        if (moduleTypes.Contains(moduleType))
        {
            return;
        }

        foreach (var dependency in moduleType.GetCustomAttributes<DependsOnAttribute>().SelectMany(x => x.DependedTypes))
        {
            AddWithDependencies(dependency, moduleTypes);
        }

        moduleTypes.Add(moduleType);
    }
}
