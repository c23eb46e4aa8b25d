/*
 * Runs a Blazor admin page for identity-server clients: a server-paged, filterable client table,
 * create and edit dialogs, delete with confirmation, and a per-client permission modal.
 * Initialization checks the permissions first, because the toolbar reads the create flag only
 * once, and then loads the identity and API resource catalogs. Opening either dialog resets that
 * dialog's working fields and reloads the catalogs. The dialog's add and move methods then change
 * in-memory lists only. Saving merges the assigned identity resources and API resource scopes into
 * one Scopes array, calls the client service, closes the dialog and reloads the table.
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
using Ixtetor.Galralin.UI.Navigation.Localization.Resource;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

[Authorize("IdentityServer.Client")]
[Route("/identityserver/clients")]
[Route("/{culture}/identityserver/clients")]
public partial class ClientManagement
{
    /// <summary>
    /// Bound from the culture segment of the second route; it stays null when the page is reached
    /// through the first route.
    /// </summary>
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

    private const string PermissionProviderName = "C";
    /// <summary>
    /// These component references start as default! and hold null until rendering assigns them, so
    /// every method below checks them for null before calling into them.
    /// </summary>
    private MudTable<ClientWithDetailsDto> _table = default!;
    private MudDialog _createDialog = default!;
    private MudDialog _editDialog = default!;
    private MudForm _createForm = default!;
    private MudForm _editForm = default!;
    private PermissionManagementModal _permissionModal = default!;

    /// <summary>
    /// Working model for the create dialog; OpenCreateDialogAsync replaces it with a fresh instance
    /// each time so values from an earlier attempt don't carry over.
    /// </summary>
    private CreateClientDto _newClient = new();
    private DateTime? _createSecretExpiration;
    /// <summary>
    /// Editable copy of the client loaded by OpenEditDialogAsync; nothing reaches the server until
    /// SaveEditAsync builds an UpdateClientDto from it.
    /// </summary>
    private ClientEditView _editingClient = new();
    private DateTime? _editSecretExpiration;
    /// <summary>
    /// Kept apart from _editingClient because ClientEditView has no id; SaveEditAsync passes this
    /// value to UpdateAsync.
    /// </summary>
    private Guid _editingClientId;

    /// <summary>
    /// Computed once in SetPermissionsAsync during initialization and not refreshed afterwards; the
    /// open, delete and permission methods return early when their flag is false.
    /// </summary>
    private bool _canCreate;
    private bool _canEdit;
    private bool _canDelete;
    private bool _canManagePermissions;

    protected List<BreadcrumbItem> BreadcrumbItems { get; } = [];
    protected PageToolbar Toolbar { get; } = new();

    /// <summary>
    /// Sent unchanged as the Filter of every page request, so a changed filter only takes effect on
    /// the next table reload.
    /// </summary>
    private string _filter = string.Empty;
    /// <summary>
    /// Holds only the rows of the most recently loaded page; LoadClientsAsync clears and refills it
    /// on each request.
    /// </summary>
    private readonly List<ClientWithDetailsDto> _clients = [];

    /// <summary>
    /// Input buffer for one secret in the create dialog; AddCreateSecretAsync copies it into
    /// _createSecrets and then resets it.
    /// </summary>
    private ClientSecretDto _createSecret = new() { Type = "SharedSecret" };
    private ClientSecretDto _editSecret = new() { Type = "SharedSecret" };
    /// <summary>
    /// Secrets collected for the new client; SaveCreateAsync turns them into the Secrets array of
    /// the create request.
    /// </summary>
    private readonly List<ClientSecretDto> _createSecrets = [];

    /// <summary>
    /// Identity resource names split into assigned and available lists, one pair per dialog; the
    /// Move methods shift a name between the two lists of a pair.
    /// </summary>
    private readonly List<string> _createAssignedIdentityResources = [];
    private readonly List<string> _createAvailableIdentityResources = [];
    private readonly List<string> _editAssignedIdentityResources = [];
    private readonly List<string> _editAvailableIdentityResources = [];
    /// <summary>
    /// Keyed by API resource name, each value holding the selected scope names of that resource;
    /// SaveCreateAsync and SaveEditAsync flatten all the values into the Scopes array.
    /// </summary>
    private readonly Dictionary<string, List<string>> _createAssignedApiResourceScopes = [];
    private readonly Dictionary<string, List<string>> _editAssignedApiResourceScopes = [];
    /// <summary>
    /// Catalog of API resources with their scopes, refreshed by LoadAllResourcesAsync;
    /// AssignAllApiResourceScopes reads scope lists from it.
    /// </summary>
    private readonly List<ApiResourceWithDetailsDto> _allApiResources = [];

    /// <summary>
    /// Pairs of display text and stored value; the secret Add methods reset the buffer to the first
    /// entry, whose value matches the "SharedSecret" literal used for the initial buffers.
    /// </summary>
    private readonly List<(string Text, string Value)> _secretTypeItems =
    [
        ("Shared Secret", "SharedSecret"),
        ("X509 Thumbprint", "X509Thumbprint")
    ];

    /// <summary>
    /// The "custom" value is a marker, not a grant type: AddGrantType stores _editCustomGrantType
    /// instead whenever it is selected.
    /// </summary>
    private readonly List<(string Text, string Value)> _grantTypeItems =
    [
        ("Authorization Code", "authorization_code"),
        ("Client Credentials", "client_credentials"),
        ("Implicit", "implicit"),
        ("Hybrid", "hybrid"),
        ("Password", "password"),
        ("Device Code", "urn:ietf:params:oauth:grant-type:device_code"),
        ("Custom", "custom")
    ];

    /// <summary>
    /// Input buffers for the edit dialog's list editors; OpenEditDialogAsync clears all of them so
    /// text typed for one client doesn't appear when another is opened.
    /// </summary>
    private string _editCallbackUri = string.Empty;
    private string _editPostLogoutUri = string.Empty;
    private string _editCorsOrigin = string.Empty;
    private string _editClaimType = string.Empty;
    private string _editClaimValue = string.Empty;
    /// <summary>
    /// Defaults to the first grant type entry and is reset to the same value each time the edit
    /// dialog opens.
    /// </summary>
    private string _editGrantType = "authorization_code";
    private string _editCustomGrantType = string.Empty;
    private string _editRestriction = string.Empty;
    private ClientPropertyDto _editProperty = new();

    /// <summary>
    /// The order matters: SetToolbar reads _canCreate, so the permission checks must finish before
    /// it runs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SetPermissionsAsync();
        SetBreadcrumbs();
        SetToolbar();
        await LoadAllResourcesAsync();
    }

    private async Task<TableData<ClientWithDetailsDto>> LoadClientsAsync(TableState state, CancellationToken cancellationToken)
    {
        // The page index times the page size gives the rows to skip; with Page 2 and PageSize 10
        // the request skips 20 rows and asks for at most 10.
        var input = new GetClientListInput
        {
            Filter = _filter,
            SkipCount = state.Page * state.PageSize,
            MaxResultCount = state.PageSize,
        };

        var result = await ClientAppService.GetListAsync(input);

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
        // Only the Enter key triggers a reload from the server, and only once the table reference
        // exists; every other key returns a completed task.
        if (e.Key == "Enter" && _table is not null)
        {
            return _table.ReloadServerData();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The four checks are awaited one after another, and each result goes into its own flag.
    /// </summary>
    private async Task SetPermissionsAsync()
    {
        _canCreate = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.Create");
        _canEdit = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.Update");
        _canDelete = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.Delete");
        _canManagePermissions = await AuthorizationService.IsGrantedAsync("IdentityServer.Client.ManagePermissions");
    }

    private void SetBreadcrumbs()
    {
        // Each breadcrumb has no link and is created with the disabled flag, so the trail only
        // labels the page's place in the menus.
        BreadcrumbItems.Add(new BreadcrumbItem(LUiNavigation["Menu:Administration"], null, true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Menu:IdentityServer"], null, true));
        BreadcrumbItems.Add(new BreadcrumbItem(L["Clients"], null, true));
    }

    private void SetToolbar()
    {
        // This runs once during initialization, so a user without create permission never gets the
        // button, even if the permission is granted later.
        if (_canCreate)
        {
            Toolbar.AddButton(L["CreateANewClient"], OpenCreateDialogAsync, Icons.Material.Filled.Add);
        }
    }

    /// <summary>
    /// Catalog refresh shared by initialization and both dialog-open methods. It overwrites both
    /// available identity resource lists with the full set of names, which also discards moves made
    /// in an earlier dialog session.
    /// </summary>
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

    /// <summary>
    /// Resets every piece of create state before showing the dialog, so a cancelled or earlier
    /// create leaves nothing behind.
    /// </summary>
    private async Task OpenCreateDialogAsync()
    {
        _newClient = new CreateClientDto();
        _createSecret = new ClientSecretDto { Type = "SharedSecret" };
        _createSecretExpiration = null;
        _createSecrets.Clear();

        // Reloads the catalogs so that newly added identity or API resources show up, and so that
        // the create available list again holds every identity resource name.
        await LoadAllResourcesAsync();

        _createAssignedIdentityResources.Clear();
        _createAssignedApiResourceScopes.Clear();

        foreach (var apiResource in _allApiResources)
        {
            // Every known API resource starts with an empty scope list, so each resource name has
            // an entry before the user assigns anything.
            _createAssignedApiResourceScopes[apiResource.Name] = new List<string>();
        }

        if (_createDialog is not null)
        {
            // InvokeAsync runs the dialog call on the component's renderer context.
            await InvokeAsync(() => _createDialog.ShowAsync());
        }
    }

    private async Task SaveCreateAsync()
    {
        if (_newClient is null)
        {
            return;
        }

        // When the form reference is missing, validation is skipped and the save goes ahead.
        if (_createForm is not null)
        {
            await _createForm.ValidateAsync();
            if (!_createForm.IsValid)
            {
                return;
            }
        }

        // Scopes are identity resource names followed by API scope names. For example, assigned
        // ["openid", "profile"] plus {"api1": ["api1.read"]} gives ["openid", "profile",
        // "api1.read"]; duplicates are not removed.
        var allScopes = _createAssignedIdentityResources.ToList();
        allScopes.AddRange(_createAssignedApiResourceScopes.SelectMany(x => x.Value));
        _newClient.Scopes = allScopes.ToArray();
        _newClient.Secrets = _createSecrets.ToArray();

        // If CreateAsync throws, the later steps don't run, so no success message is shown and the
        // dialog stays open.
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

    /// <summary>
    /// Adds the buffered secret to the create list once both Value and Description are non-blank.
    /// Each missing field raises a warning and stops the method.
    /// </summary>
    private async Task AddCreateSecretAsync()
    {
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

        // A secret counts as a duplicate when an entry with the same Type and Value already
        // exists. In that case nothing is added and the buffer keeps its input.
        if (!_createSecrets.Any(s => s.Type == _createSecret.Type && s.Value == _createSecret.Value))
        {
            _createSecrets.Add(new ClientSecretDto
            {
                Type = _createSecret.Type,
                Value = _createSecret.Value,
                Description = _createSecret.Description,
                Expiration = _createSecretExpiration,
            });

            // The buffer and its expiration are reset only after a successful add, ready for the
            // next secret.
            _createSecret = new ClientSecretDto { Type = _secretTypeItems.First().Value };
            _createSecretExpiration = null;
        }
    }

    /// <summary>
    /// Loads the full client from the service instead of using the table row, so the dialog starts
    /// from the server's current state.
    /// </summary>
    private async Task OpenEditDialogAsync(ClientWithDetailsDto dto)
    {
        if (!_canEdit)
        {
            return;
        }

        var entity = await ClientAppService.GetAsync(dto.Id);
        _editingClientId = entity.Id;

        // Copies the client into the editable view. Each null collection becomes an empty list,
        // and nested entries become plain strings (grant type, provider, redirect URI, post-logout
        // URI, origin) so the Add methods can compare them directly.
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

        // Clears every edit input buffer so that nothing typed for a previously edited client
        // remains.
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

        // This must run before the scope split below, because it refills
        // _editAvailableIdentityResources with every identity resource name.
        await LoadAllResourcesAsync();

        // A set of the client's stored scope names, used for the membership tests below.
        var allScopes = entity.AllowedScopes?.Select(x => x.Scope).ToHashSet() ?? new HashSet<string>();

        _editAssignedIdentityResources.Clear();
        // Splits the identity resources by the stored scopes. With available ["openid", "profile",
        // "email"] and scopes {"openid", "api1.read"}, assigned becomes ["openid"] and available
        // becomes ["profile", "email"].
        _editAssignedIdentityResources.AddRange(_editAvailableIdentityResources.Where(r => allScopes.Contains(r)));
        _editAvailableIdentityResources.RemoveAll(r => _editAssignedIdentityResources.Contains(r));

        _editAssignedApiResourceScopes.Clear();
        foreach (var apiResource in _allApiResources)
        {
            // For each API resource, only its own scopes that the client already has are
            // preselected; for example, scopes ["api1.read", "api1.write"] intersected with the
            // set above give ["api1.read"].
            _editAssignedApiResourceScopes[apiResource.Name] = apiResource.Scopes.Select(x => x.Scope).Intersect(allScopes).ToList();
        }

        if (_editDialog is not null)
        {
            await InvokeAsync(() => _editDialog.ShowAsync());
        }
    }

    /// <summary>
    /// Builds the update request from the edit view and the current scope selection, then saves it
    /// under the stored id.
    /// </summary>
    private async Task SaveEditAsync()
    {
        if (_editingClient == null) return;
        if (_editForm is not null)
        {
            await _editForm.ValidateAsync();
            if (!_editForm.IsValid) return;
        }

        // Built the same way as in SaveCreateAsync: identity resource names first, then every API
        // resource's assigned scopes.
        var allScopes = _editAssignedIdentityResources.ToList();
        allScopes.AddRange(_editAssignedApiResourceScopes.SelectMany(x => x.Value));

        var updateDto = new UpdateClientDto
        {
            ClientName = _editingClient.ClientName,
            Description = _editingClient.Description,
            ClientUri = _editingClient.ClientUri,
            LogoUri = _editingClient.LogoUri,
            Enabled = _editingClient.Enabled,
            RequireConsent = _editingClient.RequireConsent,
            RequireRequestObject = _editingClient.RequireRequestObject,
            AllowRememberConsent = _editingClient.AllowRememberConsent,
            AllowOfflineAccess = _editingClient.AllowOfflineAccess,
            AllowAccessTokensViaBrowser = _editingClient.AllowAccessTokensViaBrowser,
            RequirePkce = _editingClient.RequirePkce,
            RequireClientSecret = _editingClient.RequireClientSecret,
            FrontChannelLogoutUri = _editingClient.FrontChannelLogoutUri,
            FrontChannelLogoutSessionRequired = _editingClient.FrontChannelLogoutSessionRequired,
            BackChannelLogoutUri = _editingClient.BackChannelLogoutUri,
            BackChannelLogoutSessionRequired = _editingClient.BackChannelLogoutSessionRequired,
            AllowedIdentityTokenSigningAlgorithms = _editingClient.AllowedIdentityTokenSigningAlgorithms,
            EnableLocalLogin = _editingClient.EnableLocalLogin,
            IncludeJwtId = _editingClient.IncludeJwtId,
            AlwaysSendClientClaims = _editingClient.AlwaysSendClientClaims,
            PairWiseSubjectSalt = _editingClient.PairWiseSubjectSalt,
            AccessTokenLifetime = _editingClient.AccessTokenLifetime,
            AccessTokenType = _editingClient.AccessTokenType,
            ConsentLifetime = _editingClient.ConsentLifetime,
            UserSsoLifetime = _editingClient.UserSsoLifetime,
            UserCodeType = _editingClient.UserCodeType,
            DeviceCodeLifetime = _editingClient.DeviceCodeLifetime,
            ClientSecrets = _editingClient.ClientSecrets.ToArray(),
            Claims = _editingClient.Claims.ToArray(),
            Properties = _editingClient.Properties.ToArray(),
            AllowedGrantTypes = _editingClient.AllowedGrantTypes.ToArray(),
            IdentityProviderRestrictions = _editingClient.IdentityProviderRestrictions.ToArray(),
            Scopes = allScopes.ToArray(),
            AllowedCorsOrigins = _editingClient.AllowedCorsOrigins.ToArray(),
            RedirectUris = _editingClient.RedirectUris.ToArray(),
            PostLogoutRedirectUris = _editingClient.PostLogoutRedirectUris.ToArray()
        };

        // If UpdateAsync throws, the dialog stays open, the edits stay in _editingClient, and no
        // success message is shown.
        await ClientAppService.UpdateAsync(_editingClientId, updateDto);
        await UiMessageService.Success(L["SavedSuccessfully"]);
        if (_editDialog is not null)
            await InvokeAsync(() => _editDialog.CloseAsync());
        if (_table is not null)
            await InvokeAsync(() => _table.ReloadServerData());
    }

    private async Task CloseEditDialogAsync()
    {
        if (_editDialog is not null)
            await InvokeAsync(() => _editDialog.CloseAsync());
    }

    /// <summary>
    /// Deletes a client only when the user has delete permission and confirms the warning;
    /// otherwise it returns without calling the service.
    /// </summary>
    private async Task DeleteAsync(ClientWithDetailsDto dto)
    {
        if (!_canDelete)
        {
            return;
        }
        if (!await UiMessageService.Confirm(L["ClientsDeletionWarningMessage"], L["AreYouSure"]))
        {
            return;
        }
        await ClientAppService.DeleteAsync(dto.Id);
        await UiMessageService.Success(L["DeletedSuccessfully"]);
        if (_table is not null)
            await InvokeAsync(() => _table.ReloadServerData());
    }

    private async Task OpenPermissionsAsync(ClientWithDetailsDto dto)
    {
        // Returns silently both without the permission and before the modal reference exists.
        if (!_canManagePermissions || _permissionModal is null)
        {
            return;
        }
        // Permissions for a client are opened under the provider name "C", keyed by the client id,
        // which every client has and no other client shares.
        await InvokeAsync(() => _permissionModal.OpenAsync(PermissionProviderName, dto.ClientId));
    }

    /// <summary>
    /// Works like AddCreateSecretAsync, but the secret goes straight into the edit view's
    /// ClientSecrets, so it is sent with the rest of the client on save.
    /// </summary>
    private async Task AddEditSecretAsync()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editSecret.Value))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Value"].Value]);
            return;
        }
        if (string.IsNullOrWhiteSpace(_editSecret.Description))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Description"].Value]);
            return;
        }
        // Duplicates are matched on Type and Value. On a duplicate the buffer is kept, so the user
        // can still see the rejected input.
        if (!_editingClient.ClientSecrets.Any(s => s.Type == _editSecret.Type && s.Value == _editSecret.Value))
        {
            _editingClient.ClientSecrets.Add(new ClientSecretDto
            {
                Type = _editSecret.Type,
                Value = _editSecret.Value,
                Description = _editSecret.Description,
                Expiration = _editSecretExpiration
            });
            _editSecret = new ClientSecretDto { Type = _secretTypeItems.First().Value };
            _editSecretExpiration = null;
        }
    }

    /// <summary>
    /// Adds the typed redirect URI when it is non-blank and not already present, using exact string
    /// comparison. Unlike the claim and restriction inputs, the input is cleared even when it was a
    /// duplicate.
    /// </summary>
    private void AddRedirectUri()
    {
        if (_editingClient == null || string.IsNullOrWhiteSpace(_editCallbackUri)) return;
        // The list is initialized to empty by ClientEditView and by OpenEditDialogAsync; this
        // keeps the method working if it were ever set to null.
        _editingClient.RedirectUris ??= [];
        if (!_editingClient.RedirectUris.Contains(_editCallbackUri))
            _editingClient.RedirectUris.Add(_editCallbackUri);
        _editCallbackUri = string.Empty;
    }

    /// <summary>
    /// Same rules as AddRedirectUri, applied to the post-logout redirect list.
    /// </summary>
    private void AddPostLogoutUri()
    {
        if (_editingClient == null || string.IsNullOrWhiteSpace(_editPostLogoutUri)) return;
        _editingClient.PostLogoutRedirectUris ??= [];
        if (!_editingClient.PostLogoutRedirectUris.Contains(_editPostLogoutUri))
            _editingClient.PostLogoutRedirectUris.Add(_editPostLogoutUri);
        _editPostLogoutUri = string.Empty;
    }

    /// <summary>
    /// Same rules as AddRedirectUri, applied to the allowed CORS origins; matching is on the exact
    /// string as typed.
    /// </summary>
    private void AddCorsOrigin()
    {
        if (_editingClient == null || string.IsNullOrWhiteSpace(_editCorsOrigin)) return;
        _editingClient.AllowedCorsOrigins ??= [];
        if (!_editingClient.AllowedCorsOrigins.Contains(_editCorsOrigin))
            _editingClient.AllowedCorsOrigins.Add(_editCorsOrigin);
        _editCorsOrigin = string.Empty;
    }

    /// <summary>
    /// Value is checked before Type, so when both are blank only the value warning appears.
    /// </summary>
    private async Task AddClaimAsync()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editClaimValue))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Value"].Value]);
            return;
        }
        if (string.IsNullOrWhiteSpace(_editClaimType))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Type"].Value]);
            return;
        }
        _editingClient.Claims ??= [];
        // A claim is a duplicate only when both Type and Value match, so one type may appear with
        // several values. The inputs are cleared only after an add.
        if (!_editingClient.Claims.Any(c => c.Type == _editClaimType && c.Value == _editClaimValue))
        {
            _editingClient.Claims.Add(new ClientClaimDto { Type = _editClaimType, Value = _editClaimValue });
            _editClaimType = string.Empty;
            _editClaimValue = string.Empty;
        }
    }

    /// <summary>
    /// Neither grant type input is cleared after adding, and a selected "custom" with a blank
    /// custom name adds nothing and shows no warning.
    /// </summary>
    private void AddGrantType()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editGrantType)) return;
        _editingClient.AllowedGrantTypes ??= [];
        // For example, selecting "custom" with custom text "my_grant" adds "my_grant", while
        // selecting "password" adds "password" and ignores the custom text.
        var grantType = _editGrantType == "custom" ? _editCustomGrantType : _editGrantType;
        if (!string.IsNullOrWhiteSpace(grantType) && !_editingClient.AllowedGrantTypes.Contains(grantType))
            _editingClient.AllowedGrantTypes.Add(grantType);
    }

    /// <summary>
    /// Adds an identity provider restriction when it is non-blank and not already listed; a
    /// duplicate leaves the input in place and shows no message.
    /// </summary>
    private async Task AddRestrictionAsync()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editRestriction))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Restrictions"].Value]);
            return;
        }
        _editingClient.IdentityProviderRestrictions ??= [];
        if (!_editingClient.IdentityProviderRestrictions.Contains(_editRestriction))
        {
            _editingClient.IdentityProviderRestrictions.Add(_editRestriction);
            _editRestriction = string.Empty;
        }
    }

    /// <summary>
    /// Key is checked before Value. A duplicate needs both Key and Value to match, so the same key
    /// with a different value is added as a second entry.
    /// </summary>
    private async Task AddPropertyAsync()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editProperty.Key))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Key"].Value]);
            return;
        }
        if (string.IsNullOrWhiteSpace(_editProperty.Value))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Value"].Value]);
            return;
        }
        _editingClient.Properties ??= [];
        if (!_editingClient.Properties.Any(p => p.Key == _editProperty.Key && p.Value == _editProperty.Value))
        {
            _editingClient.Properties.Add(new ClientPropertyDto { Key = _editProperty.Key, Value = _editProperty.Value });
            _editProperty = new ClientPropertyDto();
        }
    }

    /// <summary>
    /// The isCreate flag picks which dialog's list pair to change. The Contains check keeps the
    /// target list free of repeats even if the same name is moved twice.
    /// </summary>
    private void MoveIdentityResourceToAvailable(string resource, bool isCreate)
    {
        if (isCreate)
        {
            _createAssignedIdentityResources.Remove(resource);
            if (!_createAvailableIdentityResources.Contains(resource))
                _createAvailableIdentityResources.Add(resource);
        }
        else
        {
            _editAssignedIdentityResources.Remove(resource);
            if (!_editAvailableIdentityResources.Contains(resource))
                _editAvailableIdentityResources.Add(resource);
        }
    }

    /// <summary>
    /// Mirror of MoveIdentityResourceToAvailable. Removing a name that isn't in the source list
    /// does nothing, but the name is still added to the assigned list.
    /// </summary>
    private void MoveIdentityResourceToAssigned(string resource, bool isCreate)
    {
        if (isCreate)
        {
            _createAvailableIdentityResources.Remove(resource);
            if (!_createAssignedIdentityResources.Contains(resource))
                _createAssignedIdentityResources.Add(resource);
        }
        else
        {
            _editAvailableIdentityResources.Remove(resource);
            if (!_editAssignedIdentityResources.Contains(resource))
                _editAssignedIdentityResources.Add(resource);
        }
    }

    /// <summary>
    /// Replaces the resource's selection with all of its scopes from the catalog. A name not in the
    /// catalog changes nothing.
    /// </summary>
    private void AssignAllApiResourceScopes(string apiResourceName, bool isCreate)
    {
        var apiResource = _allApiResources.FirstOrDefault(x => x.Name == apiResourceName);
        if (apiResource == null) return;
        var scopes = apiResource.Scopes.Select(x => x.Scope).ToList();
        if (isCreate)
            _createAssignedApiResourceScopes[apiResourceName] = scopes;
        else
            _editAssignedApiResourceScopes[apiResourceName] = scopes;
    }

    /// <summary>
    /// Does not look the name up in the catalog, so an unknown name gets an empty entry; an empty
    /// entry adds nothing when the scopes are flattened on save.
    /// </summary>
    private void RemoveAllApiResourceScopes(string apiResourceName, bool isCreate)
    {
        if (isCreate)
            _createAssignedApiResourceScopes[apiResourceName] = [];
        else
            _editAssignedApiResourceScopes[apiResourceName] = [];
    }

    /// <summary>
    /// Dialog-side copy of the client being edited; the id stays in _editingClientId.
    /// </summary>
    private class ClientEditView
    {
        /// <summary>
        /// Scalar values are copied one to one from the loaded client and sent back unchanged by
        /// SaveEditAsync unless the dialog edits them.
        /// </summary>
        public string? ClientName { get; set; }
        public string? Description { get; set; }
        public string? ClientUri { get; set; }
        public string? LogoUri { get; set; }
        public bool Enabled { get; set; }
        public bool RequireConsent { get; set; }
        public bool RequireRequestObject { get; set; }
        public bool AllowRememberConsent { get; set; }
        public bool AllowOfflineAccess { get; set; }
        public bool AllowAccessTokensViaBrowser { get; set; }
        public bool RequirePkce { get; set; }
        public bool RequireClientSecret { get; set; }
        public string? FrontChannelLogoutUri { get; set; }
        public bool FrontChannelLogoutSessionRequired { get; set; }
        public string? BackChannelLogoutUri { get; set; }
        public bool BackChannelLogoutSessionRequired { get; set; }
        public string? AllowedIdentityTokenSigningAlgorithms { get; set; }
        public bool EnableLocalLogin { get; set; }
        public bool IncludeJwtId { get; set; }
        public bool AlwaysSendClientClaims { get; set; }
        public string? PairWiseSubjectSalt { get; set; }
        public int AccessTokenLifetime { get; set; }
        public int AccessTokenType { get; set; }
        public int? ConsentLifetime { get; set; }
        public int? UserSsoLifetime { get; set; }
        public string? UserCodeType { get; set; }
        public int DeviceCodeLifetime { get; set; }
        /// <summary>
        /// Every collection starts as an empty, non-null list, so the Add methods and SaveEditAsync
        /// can call list members without null checks.
        /// </summary>
        public List<ClientSecretDto> ClientSecrets { get; set; } = [];
        public List<ClientClaimDto> Claims { get; set; } = [];
        public List<ClientPropertyDto> Properties { get; set; } = [];
        public List<string> AllowedGrantTypes { get; set; } = [];
        public List<string> IdentityProviderRestrictions { get; set; } = [];
        public List<string> RedirectUris { get; set; } = [];
        public List<string> PostLogoutRedirectUris { get; set; } = [];
        public List<string> AllowedCorsOrigins { get; set; } = [];
    }
}
