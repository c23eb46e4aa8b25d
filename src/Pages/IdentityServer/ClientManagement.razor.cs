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
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.AspNetCore.Components;
using Ixtetor.Galralin.AspNetCore.Components.Messages;
using Ixtetor.Galralin.AspNetCore.Components.Web.Theming.MudBlazor.PageToolbars;
using Ixtetor.Galralin.Authorization;
using Ixtetor.Galralin.IdentityServer.ApiResource;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;
using Ixtetor.Galralin.IdentityServer.Client;
using Ixtetor.Galralin.IdentityServer.Client.Dtos;
using Ixtetor.Galralin.IdentityServer.IdentityResource;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.MudBlazorUI;
using Ixtetor.Galralin.PermissionManagement.Blazor.MudBlazor.Components;
using Ixtetor.Galralin.UI;
using Ixtetor.Galralin.UI.Navigation.Localization.Resource;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

[Authorize("IdentityServer.Client")]
[Route("/identityserver/clients")]
[Route("/{culture}/identityserver/clients")]
public partial class ClientManagement
{
    [Parameter]
    public string? Culture { get; set; }

    [Inject]
    private IStringLocalizer<GalralinIdentityServerResource> L { get; set; } = default!;

    [Inject]
    private IStringLocalizer<GalralinUiNavigationResource> LUiNavigation { get; set; } = default!;

    [Inject]
    private IAuthorizationService AuthorizationService { get; set; } = default!;

    [Inject]
    private IUiMessageService UiMessageService { get; set; } = default!;

    [Inject]
    private IClientAppService ClientAppService { get; set; } = default!;

    [Inject]
    private IIdentityResourceAppService IdentityResourceAppService { get; set; } = default!;

    [Inject]
    private IApiResourceAppService ApiResourceAppService { get; set; } = default!;

    /// <summary>
    /// This provider name is passed to the permission dialog, which scopes the grants to clients.
    /// </summary>
    private const string PermissionProviderName = "C";
    private MudTable<ClientWithDetailsDto> _table = default!;
    private MudDialog _createDialog = default!;
    private MudDialog _editDialog = default!;
    private MudForm _createForm = default!;
    private MudForm _editForm = default!;
    private PermissionManagementModal _permissionModal = default!;

    private CreateClientDto _newClient = new();
    private DateTime? _createSecretExpiration;
    private ClientEditView _editingClient = new();
    private DateTime? _editSecretExpiration;
    private Guid _editingClientId;

    private bool _canCreate;
    private bool _canEdit;
    private bool _canDelete;
    private bool _canManagePermissions;

    protected override async Task OnInitializedAsync()
    {
        // Permissions must be read before the toolbar is built, because SetToolbar only adds the
        // create button when _canCreate is true.
        await SetPermissionsAsync();
        SetBreadcrumbs();
        SetToolbar();
        await LoadAllResourcesAsync();
    }

    private async Task<TableData<ClientWithDetailsDto>> LoadClientsAsync(TableState state, CancellationToken cancellationToken)
    {
        // TableState pages start at zero, so page 2 with a page size of 10 skips 20 items and asks
        // for 10.
        var input = new GetClientListInput
        {
            Filter = _filter,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
        };

        var result = await ClientAppService.GetListAsync(input);

        // The current page is copied into _clients, which is replaced on every reload rather than
        // added to.
        _clients.Clear();
        _clients.AddRange(result.Items);

        return new TableData<ClientWithDetailsDto>
        {
            TotalItems = (int)result.TotalCount,
            Items = result.Items,
        };
    }

    private Task OnSearchKeyUp(KeyboardEventArgs e)
    {
        // The search runs only on Enter. Typing alone does not reload the table.
        if (e.Key == "Enter" && _table is not null)
        {
            _table.ReloadServerData();
        }

        return Task.CompletedTask;
    }

    private async Task SetPermissionsAsync()
    {
        _canCreate = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.Create");
        _canEdit = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.Update");
        _canDelete = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.Delete");
        _canManagePermissions = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.ManagePermissions");
    }

    private void SetBreadcrumbs()
    {
        BreadcrumbItems.Add(new BreadcrumbItem(LUiNavigation["Menu:Administration"], null, true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:IdentityServer"], null, true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Clients"], null, true));
    }

    private void SetToolbar()
    {
        if (_canCreate)
        {
            Toolbar.AddButton(L["CreateANewClient"], OpenCreateDialogAsync, Icons.Material.Filled.Add);
        }
    }

    private async Task LoadAllResourcesAsync()
    {
        var identityResources = (await IdentityResourceAppService.GetAllListAsync()).Select(x => x.Name).ToList();
        _createAvailableIdentityResources.Clear();
        _createAvailableIdentityResources.AddRange(identityResources);
        _editAvailableIdentityResources.Clear();
        _editAvailableIdentityResources.AddRange(identityResources);

        var apiResources = await ApiResourceAppService.GetAllListAsync();
        _allApiResources.Clear();
        _allApiResources.AddRange(apiResources);
    }

    private async Task OpenCreateDialogAsync()
    {
        _newClient = new CreateClientDto();
        _createSecret = new ClientSecretDto { Type = "SharedSecret" };
        _createSecretExpiration = null;
        _createSecrets.Clear();

        // Resources are loaded again on each open so that ones added since the page loaded can be
        // chosen.
        await LoadAllResourcesAsync();

        _createAssignedIdentityResources.Clear();
        _createAssignedApiResourceScopes.Clear();

        foreach (var apiResource in _allApiResources)
        {
            // Each API resource gets an empty entry before the dialog opens, so the scope pickers
            // start with nothing selected and the lookup by name finds a list.
            _createAssignedApiResourceScopes[apiResource.Name] = new List<string>();
        }

        if (_createDialog is not null)
        {
            await InvokeAsync(() => _createDialog.ShowAsync());
        }
    }

    private async Task SaveCreateAsync()
    {
        if (_newClient is null)
        {
            return;
        }

        if (_createForm is not null)
        {
            // An invalid form stops the save without changing any state. When no form reference
            // exists, saving goes ahead without validation.
            await _createForm.ValidateAsync();
            if (!_createForm.IsValid)
            {
                return;
            }
        }

        var allScopes = _createAssignedIdentityResources.ToList();
        // Scopes from every API resource are flattened after the identity resources. The same
        // scope name assigned under two API resources is sent twice.
        allScopes.AddRange(_createAssignedApiResourceScopes.SelectMany(x => x.Value));
        // The scopes and secrets collected in the dialog replace whatever the DTO held before it
        // is sent.
        _newClient.Scopes = allScopes.ToArray();
        _newClient.Secrets = _createSecrets.ToArray();

        // If CreateAsync throws, no success message is shown and the dialog stays open.
        await ClientAppService.CreateAsync(_newClient);
        await UiMessageService.Success(L["SavedSuccessfully"]);

        if (_createDialog is not null)
        {
            await InvokeAsync(() => _createDialog.CloseAsync());
        }

        if (_table is not null)
        {
            await InvokeAsync(() => _table.ReloadServerData());
        }
    }

    private async Task CloseCreateDialogAsync()
    {
        if (_createDialog is not null)
        {
            await InvokeAsync(() => _createDialog.CloseAsync());
        }
    }

    private async Task AddCreateSecretAsync()
    {
        // Both the value and the description must be set before a secret is added. Only the first
        // missing one is reported.
        if (string.IsNullOrWhiteSpace(_createSecret.Value))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Value"].Value]);
            return;
        }

        if (string.IsNullOrWhiteSpace(_createSecret.Description))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Description"].Value]);
            return;
        }

        // A secret with the same type and value as one already added is dropped without a warning,
        // and the input fields are left as they were.
        if (!_createSecrets.Any(s => s.Type == _createSecret.Type && s.Value == _createSecret.Value))
        {
            _createSecrets.Add(new ClientSecretDto
            {
                Type = _createSecret.Type,
                Value = _createSecret.Value,
                Description = _createSecret.Description,
                Expiration = _createSecretExpiration,
            });

            // The type goes back to the first item of the secret-type list, while
            // OpenCreateDialogAsync starts it as "SharedSecret".
            _createSecret = new ClientSecretDto { Type = _secretTypeItems.First().Value };
            _createSecretExpiration = null;
        }
    }

    private async Task OpenEditDialogAsync(ClientWithDetailsDto dto)
    {
        // A user without the update permission gets no dialog, even when the row action can be
        // reached.
        if (!_canEdit)
        {
            return;
        }

        // The full client is fetched again, because the list rows may not hold every setting.
        var entity = await ClientAppService.GetAsync(dto.Id);
        _editingClientId = entity.Id;

        // Collections that are null on the DTO become empty lists, so the edit dialog can add to
        // them without null checks.
        _editingClient = new ClientEditView
        {
            ClientName = entity.ClientName,
            Description = entity.Description,
            ClientUri = entity.ClientUri,
            LogoUri = entity.LogoUri,
            Enabled = entity.Enabled,
            RequireConsent = entity.RequireConsent,
            RequireRequestObject = entity.RequireRequestObject,
            AllowRememberConsent = entity.AllowRememberConsent,
            AllowOfflineAccess = entity.AllowOfflineAccess,
            AllowAccessTokensViaBrowser = entity.AllowAccessTokensViaBrowser,
            RequirePkce = entity.RequirePkce,
            RequireClientSecret = entity.RequireClientSecret,
            FrontChannelLogoutUri = entity.FrontChannelLogoutUri,
            FrontChannelLogoutSessionRequired = entity.FrontChannelLogoutSessionRequired,
            BackChannelLogoutUri = entity.BackChannelLogoutUri,
            BackChannelLogoutSessionRequired = entity.BackChannelLogoutSessionRequired,
            AllowedIdentityTokenSigningAlgorithms = entity.AllowedIdentityTokenSigningAlgorithms,
            EnableLocalLogin = entity.EnableLocalLogin,
            IncludeJwtId = entity.IncludeJwtId,
            AlwaysSendClientClaims = entity.AlwaysSendClientClaims,
            PairWiseSubjectSalt = entity.PairWiseSubjectSalt,
            AccessTokenLifetime = entity.AccessTokenLifetime,
            AccessTokenType = entity.AccessTokenType,
            ConsentLifetime = entity.ConsentLifetime,
            UserSsoLifetime = entity.UserSsoLifetime,
            UserCodeType = entity.UserCodeType,
            DeviceCodeLifetime = entity.DeviceCodeLifetime,
            ClientSecrets = entity.ClientSecrets?.ToList() ?? new List<ClientSecretDto>(),
            Claims = entity.Claims?.ToList() ?? new List<ClientClaimDto>(),
            Properties = entity.Properties?.ToList() ?? new List<ClientPropertyDto>(),
            AllowedGrantTypes = entity.AllowedGrantTypes?.Select(x => x.GrantType).ToList() ?? new List<string>(),
            IdentityProviderRestrictions = entity.IdentityProviderRestrictions?.Select(x => x.Provider).ToList() ?? new List<string>(),
            RedirectUris = entity.RedirectUris?.Select(x => x.RedirectUri).ToList() ?? new List<string>(),
            PostLogoutRedirectUris = entity.PostLogoutRedirectUris?.Select(x => x.PostLogoutRedirectUri).ToList() ?? new List<string>(),
            AllowedCorsOrigins = entity.AllowedCorsOrigins?.Select(x => x.Origin).ToList() ?? new List<string>(),
        };

        // The per-field inputs are reset so that nothing typed for a previous client carries over.
        // The grant type defaults to "authorization_code".
        _editSecret = new ClientSecretDto { Type = "SharedSecret" };
        _editSecretExpiration = null;
        _editCallbackUri = string.Empty;
        _editPostLogoutUri = string.Empty;
        _editCorsOrigin = string.Empty;
        _editClaimType = string.Empty;
        _editClaimValue = string.Empty;
        _editGrantType = "authorization_code";
        _editCustomGrantType = string.Empty;
        _editRestriction = string.Empty;
        _editProperty = new ClientPropertyDto();

        await LoadAllResourcesAsync();

        // Every allowed scope of the client is split between identity resources and API resource
        // scopes by name, so a scope that matches neither list is not shown in the dialog.
        var allScopes = entity.AllowedScopes?.Select(x => x.Scope).ToHashSet() ?? new HashSet<string>();

        _editAssignedIdentityResources.Clear();
        // Only names that are still offered as identity resources can become assigned, so an
        // assigned scope with no matching identity resource is not listed here.
        _editAssignedIdentityResources.AddRange(_editAvailableIdentityResources.Where(r => allScopes.Contains(r)));
        // Assigned identity resources are taken out of the available list so that no name appears
        // on both sides. LoadAllResourcesAsync must run first, because it refills the available
        // list.
        _editAvailableIdentityResources.RemoveAll(r => _editAssignedIdentityResources.Contains(r));

        _editAssignedApiResourceScopes.Clear();
        foreach (var apiResource in _allApiResources)
        {
            // Each API resource gets an entry, empty when none of its scopes are assigned. A scope
            // shared by two API resources shows up under both.
            _editAssignedApiResourceScopes[apiResource.Name] = apiResource.Scopes.Select(x => x.Scope).Intersect(allScopes).ToList();
        }

        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }
}
