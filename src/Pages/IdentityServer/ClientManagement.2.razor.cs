using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Ixtetor.Galralin.AspNetCore.Components.Messages;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;
using Ixtetor.Galralin.IdentityServer.Client;
using Ixtetor.Galralin.IdentityServer.Client.Dtos;
using Ixtetor.Galralin.IdentityServer.Localization;
using Ixtetor.Galralin.PermissionManagement.Blazor.MudBlazor.Components;

namespace Ixtetor.Galralin.IdentityServer.Blazor.MudBlazor.Pages.IdentityServer;

public partial class ClientManagement
{
    /// <summary>
    /// Does nothing without a client being edited. When a form is attached, validation must pass
    /// before anything is sent.
    /// </summary>
    private async Task SaveEditAsync()
    {
        if (_editingClient == null) return;
        if (_editForm is not null)
        {
            await _editForm.ValidateAsync();
            if (!_editForm.IsValid) return;
        }

        // Scopes are sent as one flat list: assigned identity resources first, then every API
        // resource's assigned scopes. Example: identity ["openid","profile"] plus API entries
        // {"orders": ["orders.read"], "billing": []} gives ["openid","profile","orders.read"]; an
        // API entry set to an empty list adds nothing.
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

        // The update goes by the stored client id, not a field of the edited copy. If the call
        // throws, the success message, dialog close and reload are all skipped and the dialog
        // stays open.
        await ClientAppService.UpdateAsync(_editingClientId, updateDto);
        await UiMessageService.Success(L["SavedSuccessfully"]);
        if (_editDialog is not null)
            await InvokeAsync(() => _editDialog.CloseAsync());
        // The table reloads after the dialog closes so the grid shows the saved values.
        if (_table is not null)
            await InvokeAsync(() => _table.ReloadServerData());
    }

    private async Task CloseEditDialogAsync()
    {
        if (_editDialog is not null)
            await InvokeAsync(() => _editDialog.CloseAsync());
    }

    private async Task DeleteAsync(ClientWithDetailsDto dto)
    {
        if (!_canDelete)
        {
            return;
        }
        // Deletion needs both the delete permission and user confirmation; cancelling leaves the
        // client untouched.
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
        if (!_canManagePermissions || _permissionModal is null)
        {
            return;
        }
        // Permissions for a client are opened under the provider name "C", keyed by the client
        // name rather than the id.
        await InvokeAsync(() => _permissionModal.OpenAsync("C", dto.ClientName));
    }

    private async Task AddCreateSecretToListAsync()
    {
        await AddCreateSecretAsync();
    }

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
        // A secret counts as a duplicate only when both type and value match, so the same value
        // under another type is added. On a duplicate the inputs are kept and no warning is shown.
        if (!_editingClient.ClientSecrets.Any(s => s.Type == _editSecret.Type && s.Value == _editSecret.Value))
        {
            _editingClient.ClientSecrets.Add(new ClientSecretDto
            {
                Type = _editSecret.Type,
                Value = _editSecret.Value,
                Description = _editSecret.Description,
                Expiration = _editSecretExpiration
            });
            // The form resets to the first secret type item, so that list must not be empty or
            // First throws; the reset happens only after a successful add.
            _editSecret = new ClientSecretDto { Type = _secretTypeItems.First().Value };
            _editSecretExpiration = null;
        }
    }

    private void AddRedirectUri()
    {
        if (_editingClient == null || string.IsNullOrWhiteSpace(_editCallbackUri)) return;
        // A null list is created on first add. Matching is exact and case-sensitive, and the input
        // is cleared even when the address was already present.
        _editingClient.RedirectUris ??= [];
        if (!_editingClient.RedirectUris.Contains(_editCallbackUri))
            _editingClient.RedirectUris.Add(_editCallbackUri);
        _editCallbackUri = string.Empty;
    }

    private void AddPostLogoutUri()
    {
        if (_editingClient == null || string.IsNullOrWhiteSpace(_editPostLogoutUri)) return;
        _editingClient.PostLogoutRedirectUris ??= [];
        if (!_editingClient.PostLogoutRedirectUris.Contains(_editPostLogoutUri))
            _editingClient.PostLogoutRedirectUris.Add(_editPostLogoutUri);
        _editPostLogoutUri = string.Empty;
    }

    private void AddCorsOrigin()
    {
        if (_editingClient == null || string.IsNullOrWhiteSpace(_editCorsOrigin)) return;
        _editingClient.AllowedCorsOrigins ??= [];
        if (!_editingClient.AllowedCorsOrigins.Contains(_editCorsOrigin))
            _editingClient.AllowedCorsOrigins.Add(_editCorsOrigin);
        _editCorsOrigin = string.Empty;
    }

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
        // Duplicates are matched on the type and value pair. The inputs are cleared only after an
        // actual add, so a duplicate entry stays visible.
        if (!_editingClient.Claims.Any(c => c.Type == _editClaimType && c.Value == _editClaimValue))
        {
            _editingClient.Claims.Add(new ClientClaimDto { Type = _editClaimType, Value = _editClaimValue });
            _editClaimType = string.Empty;
            _editClaimValue = string.Empty;
        }
    }

    private void AddGrantType()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editGrantType)) return;
        _editingClient.AllowedGrantTypes ??= [];
        // Choosing "custom" takes the free-text grant type instead; if that text is blank nothing
        // is added. The grant type selection is never cleared, unlike the other inputs.
        var gt = _editGrantType == "custom" ? _editCustomGrantType : _editGrantType;
        if (!string.IsNullOrWhiteSpace(gt) && !_editingClient.AllowedGrantTypes.Contains(gt))
            _editingClient.AllowedGrantTypes.Add(gt);
    }

    private async Task AddRestrictionAsync()
    {
        if (_editingClient == null) return;
        if (string.IsNullOrWhiteSpace(_editRestriction))
        {
            await UiMessageService.Warn(L["MissingRequiredField", L["Restrictions"].Value]);
            return;
        }
        _editingClient.IdentityProviderRestrictions ??= [];
        // Restrictions are matched exactly; the input is kept when the value is already listed.
        if (!_editingClient.IdentityProviderRestrictions.Contains(_editRestriction))
        {
            _editingClient.IdentityProviderRestrictions.Add(_editRestriction);
            _editRestriction = string.Empty;
        }
    }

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
        // Properties count as duplicates only when key and value both match, so the same key with
        // another value is added as a second entry.
        if (!_editingClient.Properties.Any(p => p.Key == _editProperty.Key && p.Value == _editProperty.Value))
        {
            _editingClient.Properties.Add(new ClientPropertyDto { Key = _editProperty.Key, Value = _editProperty.Value });
            _editProperty = new ClientPropertyDto();
        }
    }

    /// <summary>
    /// Shared by the create and edit forms; isCreate selects which pair of lists changes. The
    /// Contains check keeps the target list free of repeats even if the move is triggered twice.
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
    /// Replaces the whole scope list for that API resource with all of its scopes, dropping any
    /// partial selection. An unknown resource name is ignored.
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
    /// Keeps the key with an empty list rather than removing it, so the resource stays listed but
    /// contributes no scopes on save.
    /// </summary>
    private void RemoveAllApiResourceScopes(string apiResourceName, bool isCreate)
    {
        if (isCreate)
            _createAssignedApiResourceScopes[apiResourceName] = [];
        else
            _editAssignedApiResourceScopes[apiResourceName] = [];
    }
}
