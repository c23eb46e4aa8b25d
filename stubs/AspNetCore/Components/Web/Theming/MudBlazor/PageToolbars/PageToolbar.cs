// Stand-in for the Galralin theme's page toolbar: the buttons that PageHeader shows.
namespace Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.PageToolbars;

public class PageToolbar
{
    public List<PageToolbarItem> Items { get; } = [];

    public PageToolbar AddButton(string text, Func<Task> clicked, string icon)
    {
        Items.Add(new PageToolbarItem(text, clicked, icon));
        return this;
    }
}

public record PageToolbarItem(string Text, Func<Task> Clicked, string Icon);
