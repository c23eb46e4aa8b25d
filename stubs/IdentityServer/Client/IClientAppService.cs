// Stand-in for the IdentityServer client application service, with its in-memory replacement.
using System.Text.Json.Nodes;
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.IdentityServer.Client.Dtos;

namespace Ixtetor.Galralin.IdentityServer.Client;

public interface IClientAppService
{
    Task<PagedResultDto<ClientWithDetailsDto>> GetListAsync(GetClientListInput input);

    Task<ClientWithDetailsDto> GetAsync(Guid id);

    Task<ClientWithDetailsDto> CreateAsync(CreateClientDto input);

    Task<ClientWithDetailsDto> UpdateAsync(Guid id, UpdateClientDto input);

    Task DeleteAsync(Guid id);
}

public class InMemoryClientAppService()
    : InMemoryAppService<ClientWithDetailsDto>(x => [x.ClientId, x.ClientName]), IClientAppService
{
    public Task<PagedResultDto<ClientWithDetailsDto>> GetListAsync(GetClientListInput input) => GetPageAsync(input.Filter, input);

    /// <summary>
    /// The callback URL becomes a redirect URI, the logout URL a post-logout redirect URI, the scopes
    /// the allowed scopes and the secrets the client's secrets.
    /// </summary>
    public Task<ClientWithDetailsDto> CreateAsync(CreateClientDto input)
    {
        var values = ValuesOf(input);
        values[nameof(ClientWithDetailsDto.RedirectUris)] = Wrap([input.CallbackUrl], nameof(ClientRedirectUriDto.RedirectUri));
        values[nameof(ClientWithDetailsDto.PostLogoutRedirectUris)] = Wrap([input.LogoutUrl], nameof(ClientPostLogoutRedirectUriDto.PostLogoutRedirectUri));
        values[nameof(ClientWithDetailsDto.AllowedScopes)] = Wrap(input.Scopes, nameof(ClientScopeDto.Scope));
        values[nameof(ClientWithDetailsDto.ClientSecrets)] = values[nameof(CreateClientDto.Secrets)]!.DeepClone();
        return InsertAsync(values);
    }

    public Task<ClientWithDetailsDto> UpdateAsync(Guid id, UpdateClientDto input)
    {
        var values = ValuesOf(input);
        values[nameof(input.AllowedGrantTypes)] = Wrap(input.AllowedGrantTypes, nameof(ClientGrantTypeDto.GrantType));
        values[nameof(input.IdentityProviderRestrictions)] = Wrap(input.IdentityProviderRestrictions, nameof(ClientIdPRestrictionDto.Provider));
        values[nameof(input.RedirectUris)] = Wrap(input.RedirectUris, nameof(ClientRedirectUriDto.RedirectUri));
        values[nameof(input.PostLogoutRedirectUris)] = Wrap(input.PostLogoutRedirectUris, nameof(ClientPostLogoutRedirectUriDto.PostLogoutRedirectUri));
        values[nameof(input.AllowedCorsOrigins)] = Wrap(input.AllowedCorsOrigins, nameof(ClientCorsOriginDto.Origin));
        values[nameof(ClientWithDetailsDto.AllowedScopes)] = Wrap(input.Scopes, nameof(ClientScopeDto.Scope));
        return ReplaceAsync(id, values);
    }

    /// <summary>
    /// Each non-blank text as an object with that text under the given name.
    /// </summary>
    private static JsonArray Wrap(IEnumerable<string?> texts, string name)
    {
        return new JsonArray(texts.Where(text => !string.IsNullOrWhiteSpace(text))
            .Select(text => (JsonNode?)new JsonObject { [name] = text })
            .ToArray());
    }
}
