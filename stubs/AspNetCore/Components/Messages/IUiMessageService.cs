// Stand-in for the Galralin framework's user-message service (implemented over MudBlazor in MudBlazorUI).
namespace Ixtetor.Galralin.AspNetCore.Components.Messages;

public interface IUiMessageService
{
    Task Success(string message);

    Task Warn(string message);

    /// <summary>
    /// True only when the user answers yes.
    /// </summary>
    Task<bool> Confirm(string message, string? title = null);
}
