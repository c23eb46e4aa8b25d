// Stand-in for the IdentityServer API resource DTOs (the members the pages use).
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;

public class GetApiResourceListInput : PagedResultRequestDto
{
    public string? Filter { get; set; }
}

public class ApiResourceWithDetailsDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; } = true;
    public bool ShowInDiscoveryDocument { get; set; }
    public string? AllowedAccessTokenSigningAlgorithms { get; set; }
    public List<ApiResourceSecretDto> Secrets { get; set; } = [];
    public List<ApiResourceScopeDto> Scopes { get; set; } = [];
    public List<ApiResourceClaimDto> UserClaims { get; set; } = [];
    public List<ApiResourcePropertyDto> Properties { get; set; } = [];
}

public class CreateApiResourceDto
{
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public string? AllowedAccessTokenSigningAlgorithms { get; set; }
    public bool ShowInDiscoveryDocument { get; set; }
    public List<ApiResourceClaimDto> UserClaims { get; set; } = [];
}

public class UpdateApiResourceDto
{
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    public string? AllowedAccessTokenSigningAlgorithms { get; set; }
    public List<ApiResourceClaimDto> UserClaims { get; set; } = [];
    public List<ApiResourceScopeDto> Scopes { get; set; } = [];
    public List<ApiResourceSecretDto>? Secrets { get; set; }
    public List<ApiResourcePropertyDto>? Properties { get; set; }
}

public class ApiResourceSecretDto
{
    public string Type { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string? Description { get; set; }
    public DateTime? Expiration { get; set; }
}

public class ApiResourceScopeDto
{
    public string Scope { get; set; } = string.Empty;
}

public class ApiResourceClaimDto
{
    public string Type { get; set; } = string.Empty;
}

public class ApiResourcePropertyDto
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}
