// Stand-in for the IdentityServer client DTOs (the members the pages use).
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityServer.Client.Dtos;

public class GetClientListInput : PagedResultRequestDto
{
    public string? Filter { get; set; }
}

public abstract class ClientSettingsDto
{
    public string? ClientName { get; set; }
    public string? Description { get; set; }
    public string? ClientUri { get; set; }
    public string? LogoUri { get; set; }
    public bool Enabled { get; set; } = true;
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
}

public class ClientWithDetailsDto : ClientSettingsDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
    public string ClientId { get; set; } = string.Empty;
    public List<ClientSecretDto>? ClientSecrets { get; set; }
    public List<ClientClaimDto>? Claims { get; set; }
    public List<ClientPropertyDto>? Properties { get; set; }
    public List<ClientGrantTypeDto>? AllowedGrantTypes { get; set; }
    public List<ClientIdPRestrictionDto>? IdentityProviderRestrictions { get; set; }
    public List<ClientRedirectUriDto>? RedirectUris { get; set; }
    public List<ClientPostLogoutRedirectUriDto>? PostLogoutRedirectUris { get; set; }
    public List<ClientCorsOriginDto>? AllowedCorsOrigins { get; set; }
    public List<ClientScopeDto>? AllowedScopes { get; set; }
}

public class CreateClientDto
{
    public string ClientId { get; set; } = string.Empty;
    public string? ClientName { get; set; }
    public string? Description { get; set; }
    public string? ClientUri { get; set; }
    public string? LogoUri { get; set; }
    public bool RequireConsent { get; set; }
    public string? CallbackUrl { get; set; }
    public string? LogoutUrl { get; set; }
    public string[] Scopes { get; set; } = [];
    public ClientSecretDto[] Secrets { get; set; } = [];
}

public class UpdateClientDto : ClientSettingsDto
{
    public ClientSecretDto[] ClientSecrets { get; set; } = [];
    public ClientClaimDto[] Claims { get; set; } = [];
    public ClientPropertyDto[] Properties { get; set; } = [];
    public string[] AllowedGrantTypes { get; set; } = [];
    public string[] IdentityProviderRestrictions { get; set; } = [];
    public string[] Scopes { get; set; } = [];
    public string[] AllowedCorsOrigins { get; set; } = [];
    public string[] RedirectUris { get; set; } = [];
    public string[] PostLogoutRedirectUris { get; set; } = [];
}

public class ClientSecretDto
{
    public string Type { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string? Description { get; set; }
    public DateTime? Expiration { get; set; }
}

public class ClientClaimDto
{
    public string Type { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public class ClientPropertyDto
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}

public class ClientGrantTypeDto
{
    public string GrantType { get; set; } = string.Empty;
}

public class ClientIdPRestrictionDto
{
    public string Provider { get; set; } = string.Empty;
}

public class ClientRedirectUriDto
{
    public string RedirectUri { get; set; } = string.Empty;
}

public class ClientPostLogoutRedirectUriDto
{
    public string PostLogoutRedirectUri { get; set; } = string.Empty;
}

public class ClientCorsOriginDto
{
    public string Origin { get; set; } = string.Empty;
}

public class ClientScopeDto
{
    public string Scope { get; set; } = string.Empty;
}
