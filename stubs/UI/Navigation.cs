// Stand-in for the Galralin framework's navigation: menu contributors and the menus they fill.
using Microsoft.Extensions.Options;

namespace Ixtetor.Galralin.UI.Navigation;

public class GalralinNavigationOptions
{
    public List<IMenuContributor> MenuContributors { get; } = [];
}

public interface IMenuContributor
{
    Task ConfigureMenuAsync(MenuConfigurationContext context);
}

public static class StandardMenus
{
    public const string Main = "Main";
}

public class MenuConfigurationContext(ApplicationMenu menu, IServiceProvider serviceProvider)
{
    public ApplicationMenu Menu { get; } = menu;

    public IServiceProvider ServiceProvider { get; } = serviceProvider;
}

public class ApplicationMenu(string name)
{
    public string Name { get; } = name;

    public List<ApplicationMenuItem> Items { get; } = [];
}

public class ApplicationMenuItem(string name, string displayName, string? url = null, string? icon = null)
{
    public string Name { get; } = name;

    public string DisplayName { get; } = displayName;

    public string? Url { get; } = url;

    public string? Icon { get; } = icon;

    public List<ApplicationMenuItem> Items { get; } = [];
}

/// <summary>
/// Builds a menu by handing it to every registered contributor in turn.
/// </summary>
public class MenuManager(IOptions<GalralinNavigationOptions> options, IServiceProvider serviceProvider)
{
    public async Task<ApplicationMenu> GetAsync(string name)
    {
        var menu = new ApplicationMenu(name);
        var context = new MenuConfigurationContext(menu, serviceProvider);
        foreach (var contributor in options.Value.MenuContributors)
        {
            await contributor.ConfigureMenuAsync(context);
        }

        return menu;
    }
}
