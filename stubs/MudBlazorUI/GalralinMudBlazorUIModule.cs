// Stand-in for the Galralin MudBlazor UI module: MudBlazor's services and the user-message service over them.
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Ixtetor.Galralin.AspNetCore.Components.Messages;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.MudBlazorUI;

public class GalralinMudBlazorUIModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddMudServices();
        context.Services.AddScoped<IUiMessageService, MudBlazorUiMessageService>();
    }
}

/// <summary>
/// Success and warning texts as snackbars; a confirmation as a message box that is true only on its yes button.
/// </summary>
public class MudBlazorUiMessageService(ISnackbar snackbar, IDialogService dialogService) : IUiMessageService
{
    public Task Success(string message)
    {
        snackbar.Add(message, Severity.Success);
        return Task.CompletedTask;
    }

    public Task Warn(string message)
    {
        snackbar.Add(message, Severity.Warning);
        return Task.CompletedTask;
    }

    public async Task<bool> Confirm(string message, string? title = null)
    {
        return await dialogService.ShowMessageBoxAsync(title, message, yesText: "Yes", cancelText: "Cancel") == true;
    }
}
