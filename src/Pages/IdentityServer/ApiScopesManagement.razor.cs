/*
 * Backs an admin page that lists API scopes in a server-paged, filterable table and creates, edits
 * and deletes them through a shared dialog. On first load it reads the three permission flags,
 * then builds the breadcrumb and toolbar from them, then fills the claim-type list. Opening the
 * dialog resets the editing model, the pending property and the two claim pools. Saving reads the
 * owned pool and the edited model, calls create or update by the IsNew flag, then closes the
 * dialog and reloads the table. The two claim pools are kept disjoint by the move methods.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtetor.Galralin.IdentityServer.ApiScope;
using Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;
using Ixtetor.Galralin.IdentityServer.ClaimType;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.AspNetCore.Components.Messages;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.PageToolbars;
using Ixtetor.Galralin.UI.Navigation.Localization.Resource;
using Ixtetor.Galralin.Authorization;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

[Route("/identityserver/api-scopes")]
[Route("/{culture}/identityserver/api-scopes")]
[Authorize("IdentityServer.ApiScope")]
public partial class ApiScopesManagement
{
    /// <summary>
    /// Filled from the culture-prefixed route.
    /// </summary>
    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    private IApiScopeAppService ApiScopeAppService { get; set; } = default!;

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

    protected List<BreadcrumbItem> BreadcrumbItems { get; } = [];

    protected PageToolbar Toolbar { get; } = new();

    /// <summary>
    /// Copy of the rows on the current table page, replaced on each server load.
    /// </summary>
    private readonly List<ApiScopeWithDetailsDto> _apiScopes = [];
    private MudTable<ApiScopeWithDetailsDto>? _table;
    /// <summary>
    /// Search text sent as the list filter; a new query runs only when the table reloads.
    /// </summary>
    private string _filter = string.Empty;

    private MudDialog? _editDialog;
    private MudForm? _editForm;
    /// <summary>
    /// Model bound to the dialog; null until a create or edit dialog is first opened.
    /// </summary>
    private ApiScopeModalView? _editingEntity;
    /// <summary>
    /// Key/value pair being typed in the dialog, not yet part of the model's properties.
    /// </summary>
    private ApiScopePropertyDto _editingProperty = new();

    /// <summary>
    /// Claim types assigned to the scope being edited; on save each becomes one user claim.
    /// </summary>
    private readonly List<string> _ownedClaimTypes = [];
    /// <summary>
    /// All known claim types minus those in the owned pool while an edit is open.
    /// </summary>
    private readonly List<string> _availableClaimTypes = [];

    private bool _canCreate;
    private bool _canEdit;
    private bool _canDelete;

    /// <summary>
    /// Permissions must be read before the toolbar is built, since the create button is added only
    /// when the create flag is set.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        SetBreadcrumbs();
        SetToolbar();
        await LoadAllClaimTypesAsync();
    }

    /// <summary>
    /// Server-data callback for the table. The row offset is page index times page size, so page 2
    /// with size 10 asks the service to skip 20 and return at most 10.
    /// </summary>
    private async Task<TableData<ApiScopeWithDetailsDto>> LoadApiScopesAsync(
        TableState state,
        CancellationToken cancellationToken)
    {
        var input = new GetApiScopeListInput
        {
            Filter = _filter,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize
        };

        var result = await ApiScopeAppService.GetListAsync(input);

        _apiScopes.Clear();
        _apiScopes.AddRange(result.Items);

        // The service total is cast to int for the table's pager.
        return new TableData<ApiScopeWithDetailsDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items
        };
    }

    /// <summary>
    /// Only the Enter key reloads the table; other keys change nothing.
    /// </summary>
    private Task OnSearchKeyUp(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" && _table != null)
        {
            return _table.ReloadServerData();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each flag also guards its handler, so rows or buttons shown without the permission still do
    /// nothing.
    /// </summary>
    private async Task SetPermissionsAsync()
    {
        _canCreate = await AuthorizationService.IsGrantedAsync("IdentityServer.ApiScope.Create");
        _canEdit = await AuthorizationService.IsGrantedAsync("IdentityServer.ApiScope.Update");
        _canDelete = await AuthorizationService.IsGrantedAsync("IdentityServer.ApiScope.Delete");
    }

    private void SetBreadcrumbs()
    {
        BreadcrumbItems.Add(new BreadcrumbItem(LUiNavigation["Menu:Administration"], null, true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:IdentityServer"], null, true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["ApiScopes"], null, true));
    }

    private void SetToolbar()
    {
        if (_canCreate)
        {
            Toolbar.AddButton(
                L["CreateANewScope"],
                OpenCreateDialogAsync,
                Icons.Material.Filled.Add);
        }
    }

    /// <summary>
    /// Replaces the available pool with the name of every claim type, undoing any earlier removals.
    /// </summary>
    private async Task LoadAllClaimTypesAsync()
    {
        var allClaimTypes = await ClaimTypeAppService.GetListAsync();
        _availableClaimTypes.Clear();
        _availableClaimTypes.AddRange(allClaimTypes.Select(x => x.Name));
    }

    /// <summary>
    /// New scopes start enabled with no properties and no owned claims.
    /// </summary>
    private async Task OpenCreateDialogAsync()
    {
        _editingEntity = new ApiScopeModalView
        {
            IsNew = true,
            Enabled = true,
            Properties = []
        };
        _editingProperty = new ApiScopePropertyDto();
        _ownedClaimTypes.Clear();
        // Reloading here restores claim types that an earlier edit dialog removed from the
        // available pool.
        await LoadAllClaimTypesAsync();

        if (_editDialog != null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    private async Task OpenEditDialogAsync(ApiScopeWithDetailsDto dto)
    {
        if (!_canEdit)
        {
            return;
        }

        // Reads the scope again by id so the dialog gets its properties and user claims.
        var detailed = await ApiScopeAppService.GetAsync(dto.Id);

        _editingEntity = new ApiScopeModalView
        {
            IsNew = false,
            Id = detailed.Id,
            Name = detailed.Name,
            DisplayName = detailed.DisplayName,
            Description = detailed.Description,
            Enabled = detailed.Enabled,
            Required = detailed.Required,
            Emphasize = detailed.Emphasize,
            ShowInDiscoveryDocument = detailed.ShowInDiscoveryDocument,
            Properties = detailed.Properties?.ToList() ?? []
        };
        _editingProperty = new ApiScopePropertyDto();

        // Populate owned and available claims
        _ownedClaimTypes.Clear();
        _ownedClaimTypes.AddRange(detailed.UserClaims?.Select(x => x.Type) ?? []);
        await LoadAllClaimTypesAsync();
        // Must follow the reload, since that refills the full list. With all types email, role and
        // name and owned role, the pool becomes email and name.
        _availableClaimTypes.RemoveAll(c => _ownedClaimTypes.Contains(c));

        if (_editDialog != null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Without a form reference validation is skipped and the save goes ahead.
    /// </summary>
    private async Task SaveAsync()
    {
        if (_editingEntity is null)
        {
            return;
        }

        if (_editForm is not null)
        {
            await _editForm.ValidateAsync();
            if (!_editForm.IsValid)
            {
                return;
            }
        }

        // Assemble claims from Owned Claims pool
        var claims = _ownedClaimTypes.Select(x => new ApiScopeClaimDto { Type = x }).ToList();

        // A new scope sends its name and no properties; an update sends no name but sends the
        // edited property list.
        if (_editingEntity.IsNew)
        {
            var createInput = new CreateApiScopeDto
            {
                Name = _editingEntity.Name!,
                DisplayName = _editingEntity.DisplayName!,
                Description = _editingEntity.Description,
                Enabled = _editingEntity.Enabled,
                Required = _editingEntity.Required,
                Emphasize = _editingEntity.Emphasize,
                ShowInDiscoveryDocument = _editingEntity.ShowInDiscoveryDocument,
                UserClaims = claims,
                Properties = []
            };
            await ApiScopeAppService.CreateAsync(createInput);
        }
        else
        {
            var updateInput = new UpdateApiScopeDto
            {
                DisplayName = _editingEntity.DisplayName!,
                Description = _editingEntity.Description,
                Enabled = _editingEntity.Enabled,
                Required = _editingEntity.Required,
                Emphasize = _editingEntity.Emphasize,
                ShowInDiscoveryDocument = _editingEntity.ShowInDiscoveryDocument,
                UserClaims = claims,
                Properties = _editingEntity.Properties
            };
            // If a service call throws, the lines below do not run, so no success message is shown
            // and the dialog stays open.
            await ApiScopeAppService.UpdateAsync(_editingEntity.Id, updateInput);
        }

        // Success is shown before the dialog closes and the table reloads to show the change.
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

    /// <summary>
    /// Asks for confirmation first; declining leaves the scope and table unchanged.
    /// </summary>
    private async Task DeleteAsync(ApiScopeWithDetailsDto dto)
    {
        if (!_canDelete)
        {
            return;
        }

        if (!await UiMessageService.Confirm(L["ApiScopesDeletionWarningMessage"], L["AreYouSure"]))
        {
            return;
        }

        await ApiScopeAppService.DeleteAsync(dto.Id);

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

    /// <summary>
    /// Adds the pending pair to the model only; nothing is sent until the dialog is saved.
    /// </summary>
    private async Task AddPropertyAsync()
    {
        if (_editingEntity is null)
        {
            return;
        }

        // Blank or whitespace-only keys and values are refused with a warning naming the missing
        // field.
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

        // Guards models whose property list is null.
        _editingEntity.Properties ??= [];

        // A pair counts as duplicate only when both key and value match: with (a,1) present, (a,2)
        // is added but (a,1) is skipped and the typed pair is kept.
        if (!_editingEntity.Properties.Any(p => p.Key == _editingProperty.Key && p.Value == _editingProperty.Value))
        {
            _editingEntity.Properties.Add(new ApiScopePropertyDto
            {
                Key = _editingProperty.Key,
                Value = _editingProperty.Value
            });
            // The input fields are cleared only after a successful add.
            _editingProperty = new ApiScopePropertyDto();
        }
    }

    /// <summary>
    /// Removing an absent claim is a no-op, and the Contains check keeps the target pool free of
    /// duplicates.
    /// </summary>
    private void MoveClaimToAvailable(string claim)
    {
        _ownedClaimTypes.Remove(claim);
        if (!_availableClaimTypes.Contains(claim))
        {
            _availableClaimTypes.Add(claim);
        }
    }

    private void MoveClaimToOwned(string claim)
    {
        _availableClaimTypes.Remove(claim);
        if (!_ownedClaimTypes.Contains(claim))
        {
            _ownedClaimTypes.Add(claim);
        }
    }

    /// <summary>
    /// Form model for both create and edit; IsNew picks the service call and Id is used only for
    /// updates.
    /// </summary>
    private class ApiScopeModalView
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
        public List<ApiScopePropertyDto>? Properties { get; set; }
    }
}
