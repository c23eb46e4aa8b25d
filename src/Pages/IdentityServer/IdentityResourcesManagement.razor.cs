/*
 * Backs a Blazor page that lists identity resources in a server-paged MudBlazor table and creates,
 * edits and deletes them through one dialog. Initialization checks three permissions, then builds
 * the breadcrumbs and toolbar, and then loads every claim type name. Both dialogs share the
 * editing state (`_editingEntity`, `_editingProperty` and the owned and available claim lists),
 * which `SaveAsync` turns into a create or update call. After each change the page closes the
 * dialog and reloads the table. Deleting and creating the standard resources both ask for
 * confirmation first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.Galralin.AspNetCore.Components.Messages;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.PageToolbars;
using Ixtetor.Galralin.IdentityServer.ClaimType;
using Ixtetor.Galralin.IdentityServer.IdentityResource;
using Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.UI.Navigation.Localization.Resource;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

[Authorize("IdentityServer.IdentityResource")]
[Route("/identityserver/identity-resources")]
[Route("/{culture}/identityserver/identity-resources")]
public partial class IdentityResourcesManagement
{
    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    private IIdentityResourceAppService IdentityResourceAppService { get; set; } = default!;

    [Inject]
    private IIdentityServerClaimTypeAppService ClaimTypeAppService { get; set; } = default!;

    [Inject]
    private IStringLocalizer<GalralinIdentityServerResource> L { get; set; } = default!;

    [Inject]
    private IStringLocalizer<GalralinUiNavigationResource> LUiNavigation { get; set; } = default!;

    [Inject]
    private IAuthorizationService AuthorizationService { get; set; } = default!;

    [Inject]
    private IUiMessageService UiMessageService { get; set; } = default!;

    /// <summary>
    /// Sent unchanged as the list filter on every table load; typing alone does not reload, only
    /// Enter does.
    /// </summary>
    private string _filter = string.Empty;
    /// <summary>
    /// Holds just the rows of the page loaded most recently, replaced whole on each load.
    /// </summary>
    private readonly List<IdentityResourceWithDetailsDto> _identityResources = [];

    /// <summary>
    /// Stays null until a dialog is opened; `SaveAsync` and `AddPropertyAsync` do nothing while it
    /// is null.
    /// </summary>
    private IdentityResourceModalView? _editingEntity;
    private IdentityResourcePropertyDto _editingProperty = new();
    /// <summary>
    /// Claim type names that become the resource's `UserClaims` on save; the move methods keep this
    /// list and `_availableClaimTypes` from sharing a name.
    /// </summary>
    private readonly List<string> _ownedClaimTypes = [];
    private readonly List<string> _availableClaimTypes = [];

    protected List<BreadcrumbItem> BreadcrumbItems { get; } = [];
    protected PageToolbar Toolbar { get; } = new();

    /// <summary>
    /// Permissions must be set before `SetToolbar`, because the toolbar reads `_canCreate`, which
    /// is still false until then.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        SetBreadcrumbs();
        SetToolbar();
        await LoadAllClaimTypesAsync();
    }

    /// <summary>
    /// Converts the table's zero-based page index into a skip count. For example, page 2 with page
    /// size 10 gives `SkipCount` 20 and `MaxResultCount` 10. `TotalCount` is cast to int for
    /// MudBlazor's pager.
    /// </summary>
    private async Task<TableData<IdentityResourceWithDetailsDto>> LoadIdentityResourcesAsync(
        TableState state, CancellationToken cancellationToken)
    {
        var result = await IdentityResourceAppService.GetListAsync(
            new GetIdentityResourceListInput
            {
                Filter = _filter,
                SkipCount = state.Page * state.PageSize,
                MaxResultCount = state.PageSize
            }
        );

        _identityResources.Clear();
        _identityResources.AddRange(result.Items);

        return new TableData<IdentityResourceWithDetailsDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items
        };
    }

    private Task OnSearchKeyUp(KeyboardEventArgs e)
    {
        // Any key other than Enter does nothing, as does a key press before the table reference is
        // set.
        if (e.Key == "Enter" && _table != null)
        {
            return _table.ReloadServerData();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each permission is checked on its own, one after another; no cached result is reused.
    /// </summary>
    private async Task SetPermissionsAsync()
    {
        _canCreate = await AuthorizationService.IsGrantedAsync("IdentityServer.IdentityResource.Create");
        _canEdit = await AuthorizationService.IsGrantedAsync("IdentityServer.IdentityResource.Update");
        _canDelete = await AuthorizationService.IsGrantedAsync("IdentityServer.IdentityResource.Delete");
    }

    private void SetBreadcrumbs()
    {
        // Breadcrumbs have no link and are disabled, so they only show where the page sits.
        BreadcrumbItems.Add(new BreadcrumbItem(LUiNavigation["Menu:Administration"], href: null, disabled: true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:IdentityServer"], href: null, disabled: true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["IdentityResources"], href: null, disabled: true));
    }

    private void SetToolbar()
    {
        // Users without create permission get no toolbar buttons at all, since both buttons are
        // create actions.
        if (_canCreate)
        {
            Toolbar.AddButton(
                L["CreateANewResource"],
                OpenCreateDialogAsync,
                Icons.Material.Filled.Add
            );
            Toolbar.AddButton(
                L["CreateStandardResources"],
                CreateStandardResourcesAsync,
                Icons.Material.Filled.PlaylistAdd
            );
        }
    }

    /// <summary>
    /// Replaces the whole list with every known claim type name. Owned claims are not excluded
    /// here; the edit path removes them afterwards.
    /// </summary>
    private async Task LoadAllClaimTypesAsync()
    {
        var types = await ClaimTypeAppService.GetListAsync();
        _availableClaimTypes.Clear();
        _availableClaimTypes.AddRange(types.Select(x => x.Name));
    }

    private async Task OpenCreateDialogAsync()
    {
        // A new resource starts enabled and shown in the discovery document. Clearing the owned
        // claims leaves every claim type in the available list.
        _editingEntity = new IdentityResourceModalView { IsNew = true, Enabled = true, ShowInDiscoveryDocument = true, Properties = [] };
        _editingProperty = new IdentityResourcePropertyDto();
        _ownedClaimTypes.Clear();

        await LoadAllClaimTypesAsync();

        if (_editDialog != null)
        {
            // `InvokeAsync` runs the dialog call on the component's renderer context.
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Without edit permission the call returns silently. Otherwise the details are fetched again
    /// by Id, because the row from the table may not carry current claims or properties.
    /// </summary>
    private async Task OpenEditDialogAsync(IdentityResourceWithDetailsDto dto)
    {
        if (!_canEdit)
        {
            return;
        }

        var details = await IdentityResourceAppService.GetAsync(dto.Id);

        _editingEntity = new IdentityResourceModalView
        {
            IsNew = false,
            Id = details.Id,
            Name = details.Name,
            DisplayName = details.DisplayName,
            Description = details.Description,
            Enabled = details.Enabled,
            Required = details.Required,
            Emphasize = details.Emphasize,
            ShowInDiscoveryDocument = details.ShowInDiscoveryDocument,
            Properties = details.Properties?.ToList() ?? []
        };

        _editingProperty = new IdentityResourcePropertyDto();
        _ownedClaimTypes.Clear();
        // A null `UserClaims` from the service is treated as no owned claims.
        _ownedClaimTypes.AddRange(details.UserClaims?.Select(x => x.Type) ?? Enumerable.Empty<string>());

        await LoadAllClaimTypesAsync();
        // Takes owned names out of the freshly loaded list. For example, available [email, name]
        // with owned [email] leaves available as [name].
        _availableClaimTypes.RemoveAll(c => _ownedClaimTypes.Contains(c));

        if (_editDialog != null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    private async Task SaveAsync()
    {
        if (_editingEntity == null)
        {
            return;
        }

        // When the form reference is not yet set, validation is skipped and the save goes ahead.
        if (_editForm != null)
        {
            await _editForm.ValidateAsync();
            if (!_editForm.IsValid)
            {
                return;
            }
        }

        // Each owned claim name becomes one claim DTO, in list order.
        var userClaims = _ownedClaimTypes.Select(x => new IdentityResourceClaimDto { Type = x }).ToList();

        if (_editingEntity.IsNew)
        {
            // The create request always carries an empty property list; only the update path sends
            // `_editingEntity.Properties`.
            var input = new CreateIdentityResourceDto
            {
                Name = _editingEntity.Name!,
                DisplayName = _editingEntity.DisplayName,
                Description = _editingEntity.Description,
                Enabled = _editingEntity.Enabled,
                Required = _editingEntity.Required,
                Emphasize = _editingEntity.Emphasize,
                ShowInDiscoveryDocument = _editingEntity.ShowInDiscoveryDocument,
                UserClaims = userClaims,
                Properties = []
            };
            await IdentityResourceAppService.CreateAsync(input);
        }
        else
        {
            var input = new UpdateIdentityResourceDto
            {
                Name = _editingEntity.Name!,
                DisplayName = _editingEntity.DisplayName,
                Description = _editingEntity.Description,
                Enabled = _editingEntity.Enabled,
                Required = _editingEntity.Required,
                Emphasize = _editingEntity.Emphasize,
                ShowInDiscoveryDocument = _editingEntity.ShowInDiscoveryDocument,
                UserClaims = userClaims,
                Properties = _editingEntity.Properties
            };
            await IdentityResourceAppService.UpdateAsync(_editingEntity.Id, input);
        }

        // The success message comes before the dialog is closed and the table reloaded.
        await UiMessageService.Success(L["SavedSuccessfully"]);

        if (_editDialog != null)
        {
            await InvokeAsync(() => _editDialog.CloseAsync());
        }

        if (_table != null)
        {
            await InvokeAsync(() => _table.ReloadServerData());
        }
    }

    private async Task DeleteAsync(IdentityResourceWithDetailsDto dto)
    {
        if (!_canDelete)
        {
            return;
        }

        // Declining the confirmation leaves the resource untouched and the table unchanged.
        var confirmed = await UiMessageService.Confirm(L["IdentityResourcesDeletionWarningMessage"], L["AreYouSure"]);

        if (!confirmed)
        {
            return;
        }

        await IdentityResourceAppService.DeleteAsync(dto.Id);

        await UiMessageService.Success(L["DeletedSuccessfully"]);

        if (_table != null)
        {
            await InvokeAsync(() => _table.ReloadServerData());
        }
    }

    private async Task CloseDialogAsync()
    {
        if (_editDialog != null)
        {
            await InvokeAsync(() => _editDialog.CloseAsync());
        }
    }

    private async Task AddPropertyAsync()
    {
        if (_editingEntity == null)
        {
            return;
        }

        // Key and value are both required, and blank or whitespace counts as missing. The warning
        // fills in the localized name of the missing field.
        if (string.IsNullOrWhiteSpace(_editingProperty.Key))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Key"].Value]);
            return;
        }

        if (string.IsNullOrWhiteSpace(_editingProperty.Value))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Value"].Value]);
            return;
        }

        if (_editingEntity.Properties == null)
        {
            _editingEntity.Properties = [];
        }

        // An entry counts as a duplicate only when both key and value match, so the same key with
        // a different value is still added.
        var exists = _editingEntity.Properties.Any(p =>
            p.Key == _editingProperty.Key &&
            p.Value == _editingProperty.Value);

        if (!exists)
        {
            _editingEntity.Properties.Add(
                new IdentityResourcePropertyDto
                {
                    Key = _editingProperty.Key!,
                    Value = _editingProperty.Value!
                });
            // The input is reset only after a successful add; after a duplicate, what the user
            // typed stays in the input.
            _editingProperty = new IdentityResourcePropertyDto();
        }
    }

    /// <summary>
    /// Removing a name that is not owned does nothing. The `Contains` check keeps the available
    /// list free of duplicates.
    /// </summary>
    private void MoveClaimToAvailable(string claim)
    {
        _ownedClaimTypes.Remove(claim);
        if (!_availableClaimTypes.Contains(claim))
        {
            _availableClaimTypes.Add(claim);
        }
    }

    /// <summary>
    /// Mirror of `MoveClaimToAvailable`: a name ends up in the owned list once, whatever list it
    /// came from.
    /// </summary>
    private void MoveClaimToOwned(string claim)
    {
        _availableClaimTypes.Remove(claim);
        if (!_ownedClaimTypes.Contains(claim))
        {
            _ownedClaimTypes.Add(claim);
        }
    }

    private async Task CreateStandardResourcesAsync()
    {
        if (!_canCreate)
        {
            return;
        }

        // Like delete, nothing happens unless the user confirms.
        var confirmed = await UiMessageService.Confirm(L["CreateStandardIdentityResourcesWarningMessage"]);

        if (!confirmed)
        {
            return;
        }

        await IdentityResourceAppService.CreateStandardResourcesAsync();

        // Here the table reloads before the success message, the reverse of the order in
        // `SaveAsync`.
        if (_table != null)
        {
            await InvokeAsync(() => _table.ReloadServerData());
        }

        await UiMessageService.Success(L["CreatedStandardIdentityResourcesSuccessfully"]);
    }

    #region Modal View Class & References

    /// <summary>
    /// Assigned by the page markup through component references. The null checks before each use
    /// cover calls made before the first render.
    /// </summary>
    private MudTable<IdentityResourceWithDetailsDto> _table = null!;
    private MudDialog _editDialog = null!;
    private MudForm? _editForm;

    /// <summary>
    /// Dialog state shared by the create and edit paths. `IsNew` decides whether `SaveAsync`
    /// creates or updates, and `Id` is used only for updates.
    /// </summary>
    private class IdentityResourceModalView
    {
        public bool IsNew { get; set; }
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
        public string? Description { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; }
        /// <summary>
        /// May be null on a new entity; `AddPropertyAsync` creates the list on first use.
        /// </summary>
        public List<IdentityResourcePropertyDto>? Properties { get; set; }
    }

    /// <summary>
    /// These stay false until `SetPermissionsAsync` finishes, so create, edit and delete actions
    /// are refused before that.
    /// </summary>
    private bool _canCreate;
    private bool _canEdit;
    private bool _canDelete;
    #endregion
}
