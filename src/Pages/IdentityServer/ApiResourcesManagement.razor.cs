/*
 * A Blazor page that lists API resources in a server-paged MudBlazor table and edits them in one
 * dialog used for both create and edit. On initialization it reads the create, update and delete
 * permissions first, because the toolbar's create button depends on them, and then loads all claim
 * type names. Each open-dialog handler resets the shared working state (_editingEntity, the
 * property and secret inputs, the claim lists and the scope set). SaveAsync turns that state into
 * a create or update DTO, then closes the dialog and reloads the table. Deletion asks for
 * confirmation and then also reloads the table.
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
using Ixtetor.Galralin.AspNetCore.Components;
using Ixtetor.Galralin.AspNetCore.Components.Messages;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.PageToolbars;
using Ixtetor.Galralin.IdentityServer.ApiResource;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;
using Ixtetor.Galralin.IdentityServer.ApiScope;
using Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;
using Ixtetor.Galralin.IdentityServer.ClaimType;
using Ixtetor.Galralin.IdentityServer.ClaimType.Dtos;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.UI.Navigation.Localization.Resource;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

[Authorize("IdentityServer.ApiResource")]
[Route("/identityserver/api-resources")]
[Route("/{culture}/identityserver/api-resources")]
public partial class ApiResourcesManagement
{
    /// <summary>
    /// Sent as Filter on every table load. Editing it changes nothing until the table reloads,
    /// which OnSearchKeyUp triggers on Enter.
    /// </summary>
    private string _filter = string.Empty;

    /// <summary>
    /// Holds only the items of the most recently loaded page and is replaced on each load.
    /// </summary>
    private readonly List<ApiResourceWithDetailsDto> _apiResources = new();

    protected List<BreadcrumbItem> BreadcrumbItems { get; } = new();

    protected PageToolbar Toolbar { get; } = new();

    /// <summary>
    /// May be null, so every reload call below is guarded.
    /// </summary>
    private MudTable<ApiResourceWithDetailsDto>? _table;

    private MudDialog? _editDialog;
    private MudForm? _editForm;
    /// <summary>
    /// Working copy shown in the dialog. While it is null, SaveAsync, AddPropertyAsync and
    /// AddSecretAsync return without doing anything.
    /// </summary>
    private ApiResourceModalView? _editingEntity;
    /// <summary>
    /// Kept apart from _editingSecret and copied into Expiration only when AddSecretAsync accepts a
    /// secret.
    /// </summary>
    private DateTime? _editingSecretExpiration;

    private ApiResourcePropertyDto _editingProperty = new();
    /// <summary>
    /// The default type equals the Value of the first _secretTypeItems entry, which AddSecretAsync
    /// also uses when it resets this input.
    /// </summary>
    private ApiResourceSecretDto _editingSecret = new() { Type = "SharedSecret" };

    /// <summary>
    /// Owned and available claim types act as two lists. MoveClaimToOwned and MoveClaimToAvailable
    /// shift a name between them, and SaveAsync sends only the owned list.
    /// </summary>
    private readonly List<string> _ownedClaimTypes = new();
    private readonly List<string> _availableClaimTypes = new();
    private readonly List<string> _availableScopes = new();
    /// <summary>
    /// Replaced with a new set each time a dialog opens, so no selection carries over between
    /// resources.
    /// </summary>
    private IReadOnlyCollection<string> _editingScopes = new HashSet<string>();

    /// <summary>
    /// Text is the label and Value is what gets stored in a secret's Type.
    /// </summary>
    private readonly List<(string Text, string Value)> _secretTypeItems = new()
    {
        ("Shared Secret", "SharedSecret"),
        ("X509 Thumbprint", "X509Thumbprint")
    };

    /// <summary>
    /// Set once in OnInitializedAsync. The edit and delete handlers also check their flag before
    /// acting.
    /// </summary>
    private bool _canCreate;
    private bool _canEdit;
    private bool _canDelete;

    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    private IApiResourceAppService ApiResourceAppService { get; set; } = null!;

    [Inject]
    private IApiScopeAppService ApiScopeAppService { get; set; } = null!;

    [Inject]
    private IIdentityServerClaimTypeAppService ClaimTypeAppService { get; set; } = null!;

    [Inject]
    private IStringLocalizer<GalralinIdentityServerResource> L { get; set; } = null!;

    [Inject]
    private IStringLocalizer<GalralinUiNavigationResource> LUiNavigation { get; set; } = null!;

    [Inject]
    private IAuthorizationService AuthorizationService { get; set; } = null!;

    [Inject]
    private IUiMessageService UiMessageService { get; set; } = null!;

    /// <summary>
    /// Permissions must be set before SetToolbar, or the create button would never be added.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        SetBreadcrumbs();
        SetToolbar();

        await LoadAllClaimTypesAsync();
    }

    /// <summary>
    /// SkipCount comes from the zero-based page index, e.g. Page 2 with PageSize 10 gives SkipCount
    /// 20 and MaxResultCount 10.
    /// </summary>
    private async Task<TableData<ApiResourceWithDetailsDto>> LoadApiResourcesAsync(TableState state,
        CancellationToken cancellationToken)
    {
        var input = new GetApiResourceListInput
        {
            Filter = _filter,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize
        };

        var result = await ApiResourceAppService.GetListAsync(input);

        _apiResources.Clear();
        _apiResources.AddRange(result.Items);

        // TotalItems is the server's full count rather than this page's count, which the table
        // needs for paging.
        return new TableData<ApiResourceWithDetailsDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items
        };
    }

    private Task OnSearchKeyUp(KeyboardEventArgs e)
    {
        // Only Enter triggers a reload, and only once the table reference exists. Any other key
        // completes immediately.
        if (e.Key == "Enter" && _table is not null)
        {
            return _table.ReloadServerData();
        }

        return Task.CompletedTask;
    }

    private async Task SetPermissionsAsync()
    {
        // Three separate checks, one for each action the page gates.
        _canCreate = await AuthorizationService.IsGrantedAsync("IdentityServer.ApiResource.Create");
        _canEdit = await AuthorizationService.IsGrantedAsync("IdentityServer.ApiResource.Update");
        _canDelete = await AuthorizationService.IsGrantedAsync("IdentityServer.ApiResource.Delete");
    }

    private void SetBreadcrumbs()
    {
        // No href and disabled, so these entries are plain labels. Each call appends, so calling
        // this a second time would duplicate them.
        BreadcrumbItems.Add(new BreadcrumbItem(LUiNavigation["Menu:Administration"], href: null, disabled: true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:IdentityServer"], href: null, disabled: true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["ApiResources"], href: null, disabled: true));
    }

    private void SetToolbar()
    {
        // Without the create permission the toolbar stays empty.
        if (_canCreate)
        {
            Toolbar.AddButton(L["CreateANewResource"], OpenCreateDialogAsync, Icons.Material.Filled.Add);
        }
    }

    /// <summary>
    /// Replaces the whole list, which restores any names that an earlier edit dialog removed or
    /// moved.
    /// </summary>
    private async Task LoadAllClaimTypesAsync()
    {
        var claimTypes = await ClaimTypeAppService.GetListAsync();
        _availableClaimTypes.Clear();
        _availableClaimTypes.AddRange(claimTypes.Select(x => x.Name));
    }

    /// <summary>
    /// Only the edit dialog loads scopes, because create does not send any.
    /// </summary>
    private async Task LoadAvailableScopesAsync()
    {
        var scopes = await ApiScopeAppService.GetAllListAsync();
        _availableScopes.Clear();
        _availableScopes.AddRange(scopes.Select(x => x.Name));
    }

    private async Task OpenCreateDialogAsync()
    {
        // A new resource starts with ShowInDiscoveryDocument true, and Enabled is true by the
        // class default.
        _editingEntity = new ApiResourceModalView
        {
            IsNew = true,
            ShowInDiscoveryDocument = true,
            Properties = new List<ApiResourcePropertyDto>(),
            Secrets = new List<ApiResourceSecretDto>()
        };
        _editingProperty = new ApiResourcePropertyDto();
        _editingSecret = new ApiResourceSecretDto { Type = "SharedSecret" };
        _editingSecretExpiration = null;
        _ownedClaimTypes.Clear();
        _editingScopes = new HashSet<string>();

        // Reloaded so that claim names removed or moved during a previous dialog show up again.
        await LoadAllClaimTypesAsync();

        if (_editDialog is not null)
        {
            // Run through InvokeAsync so the dialog is shown on the component's renderer context.
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    private async Task OpenEditDialogAsync(ApiResourceWithDetailsDto dto)
    {
        if (!_canEdit)
        {
            return;
        }

        // Fetches the full resource by id, because the row's DTO is not used for editing.
        var entity = await ApiResourceAppService.GetAsync(dto.Id);

        // ToList builds new lists, so properties and secrets added in the dialog stay in this copy
        // until saved. A null collection becomes an empty list.
        _editingEntity = new ApiResourceModalView
        {
            IsNew = false,
            Id = entity.Id,
            Name = entity.Name,
            DisplayName = entity.DisplayName,
            Description = entity.Description,
            Enabled = entity.Enabled,
            ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument,
            AllowedAccessTokenSigningAlgorithms = entity.AllowedAccessTokenSigningAlgorithms,
            Properties = entity.Properties?.ToList() ?? new List<ApiResourcePropertyDto>(),
            Secrets = entity.Secrets?.ToList() ?? new List<ApiResourceSecretDto>()
        };
        _editingProperty = new ApiResourcePropertyDto();
        _editingSecret = new ApiResourceSecretDto { Type = "SharedSecret" };
        _editingSecretExpiration = null;
        _ownedClaimTypes.Clear();
        // Owned claims come from the resource's UserClaims types. A null collection leaves the
        // list empty.
        _ownedClaimTypes.AddRange(entity.UserClaims?.Select(x => x.Type) ?? Enumerable.Empty<string>());

        // Loading has to happen first and filtering second, e.g. available [a, b, c] with owned
        // [b] ends as [a, c].
        await LoadAllClaimTypesAsync();

        // Hide already-owned claims from the available pool
        _availableClaimTypes.RemoveAll(c => _ownedClaimTypes.Contains(c));

        await LoadAvailableScopesAsync();
        // ToHashSet drops duplicate scope names, and a null Scopes gives an empty set.
        _editingScopes = entity.Scopes?.Select(x => x.Scope).ToHashSet() ?? new HashSet<string>();

        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    // ---- Save / Delete / Dialog ----

    private async Task SaveAsync()
    {
        if (_editingEntity is null)
        {
            return;
        }

        if (_editForm is not null)
        {
            // On invalid input the method returns with the dialog still open and nothing sent.
            await _editForm.ValidateAsync();
            if (!_editForm.IsValid)
            {
                return;
            }
        }

        // Built from the owned list for both create and update.
        var userClaims = _ownedClaimTypes.Select(x => new ApiResourceClaimDto { Type = x }).ToList();

        if (_editingEntity.IsNew)
        {
            // Create sends the name, descriptive fields, signing algorithms, discovery flag and
            // claims. Enabled, scopes, secrets and properties are not part of this DTO.
            var createDto = new CreateApiResourceDto
            {
                Name = _editingEntity.Name!,
                DisplayName = _editingEntity.DisplayName,
                Description = _editingEntity.Description,
                AllowedAccessTokenSigningAlgorithms = _editingEntity.AllowedAccessTokenSigningAlgorithms,
                ShowInDiscoveryDocument = _editingEntity.ShowInDiscoveryDocument,
                UserClaims = userClaims
            };

            await ApiResourceAppService.CreateAsync(createDto);
        }
        else
        {
            // Update sends the claims, scopes, secrets, properties and Enabled, but no Name or
            // ShowInDiscoveryDocument. Null scope names are skipped.
            var updateDto = new UpdateApiResourceDto
            {
                DisplayName = _editingEntity.DisplayName,
                Description = _editingEntity.Description,
                Enabled = _editingEntity.Enabled,
                AllowedAccessTokenSigningAlgorithms = _editingEntity.AllowedAccessTokenSigningAlgorithms,
                UserClaims = userClaims,
                Scopes = _editingScopes?.Where(x => x != null).Select(x => new ApiResourceScopeDto
                {
                    Scope = x!
                }).ToList() ?? new List<ApiResourceScopeDto>(),
                Secrets = _editingEntity.Secrets,
                Properties = _editingEntity.Properties
            };

            await ApiResourceAppService.UpdateAsync(_editingEntity.Id, updateDto);
        }

        // If CreateAsync or UpdateAsync throws, the message, close and reload steps below are
        // skipped.
        await UiMessageService.Success(L["SavedSuccessfully"]);
        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.CloseAsync());
        }

        if (_table is not null)
        {
            // Reloads the current page so the saved changes appear.
            await InvokeAsync(() => _table.ReloadServerData());
        }
    }

    private async Task DeleteAsync(ApiResourceWithDetailsDto dto)
    {
        if (!_canDelete)
        {
            return;
        }

        // Declining the confirmation returns without calling the service.
        if (!await UiMessageService.Confirm(L["ApiResourcesDeletionWarningMessage"], L["AreYouSure"]))
        {
            return;
        }

        await ApiResourceAppService.DeleteAsync(dto.Id);
        await UiMessageService.Success(L["DeletedSuccessfully"]);

        if (_table is not null)
        {
            await InvokeAsync(() => _table.ReloadServerData());
        }
    }

    /// <summary>
    /// Closes without saving. The working state stays until the next dialog opens and resets it.
    /// </summary>
    private async Task CloseDialogAsync()
    {
        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.CloseAsync());
        }
    }

    // ---- Property / secret helpers ----

    private async Task AddPropertyAsync()
    {
        if (_editingEntity is null)
        {
            return;
        }

        // Key and Value are both required, and the warning names the first missing field.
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

        _editingEntity.Properties ??= new List<ApiResourcePropertyDto>();

        // An exact Key and Value pair that already exists is ignored and the input is kept, e.g.
        // adding ("a", "1") twice stores it once. ("a", "2") is still allowed.
        if (!_editingEntity.Properties.Any(p => p.Key == _editingProperty.Key && p.Value == _editingProperty.Value))
        {
            _editingEntity.Properties.Add(new ApiResourcePropertyDto
            {
                Key = _editingProperty.Key,
                Value = _editingProperty.Value
            });
            // The input is cleared only after a successful add.
            _editingProperty = new ApiResourcePropertyDto();
        }
    }

    private async Task AddSecretAsync()
    {
        if (_editingEntity is null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(_editingSecret.Type))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Type"].Value]);
            return;
        }

        if (string.IsNullOrWhiteSpace(_editingSecret.Value))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Value"].Value]);
            return;
        }

        _editingEntity.Secrets ??= new List<ApiResourceSecretDto>();

        // Duplicates are matched on Type and Value only, so a secret that differs just in
        // description or expiration is not added.
        if (!_editingEntity.Secrets.Any(s => s.Type == _editingSecret.Type && s.Value == _editingSecret.Value))
        {
            _editingEntity.Secrets.Add(new ApiResourceSecretDto
            {
                Type = _editingSecret.Type,
                Value = _editingSecret.Value,
                Description = _editingSecret.Description,
                Expiration = _editingSecretExpiration
            });
            // Resets the type to the first entry's Value and clears the expiration, ready for the
            // next secret.
            _editingSecret = new ApiResourceSecretDto { Type = _secretTypeItems.First().Value };
            _editingSecretExpiration = null;
        }
    }

    /// <summary>
    /// Removing a name that is absent does nothing. The Contains check keeps the target list free
    /// of duplicates.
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
    /// Mirror of MoveClaimToAvailable, with the same no-op and no-duplicate behavior.
    /// </summary>
    private void MoveClaimToOwned(string claim)
    {
        _availableClaimTypes.Remove(claim);
        if (!_ownedClaimTypes.Contains(claim))
        {
            _ownedClaimTypes.Add(claim);
        }
    }

    /// <summary>
    /// Form model shared by both dialog modes. IsNew selects create or update in SaveAsync, and Id
    /// is used only when updating.
    /// </summary>
    private class ApiResourceModalView
    {
        public bool IsNew { get; set; }

        public Guid Id { get; set; }

        public string? Name { get; set; }

        public string? DisplayName { get; set; }

        public string? Description { get; set; }

        public bool Enabled { get; set; } = true;

        public bool ShowInDiscoveryDocument { get; set; }

        public string? AllowedAccessTokenSigningAlgorithms { get; set; }

        public List<ApiResourcePropertyDto>? Properties { get; set; }

        public List<ApiResourceSecretDto>? Secrets { get; set; }
    }
}
