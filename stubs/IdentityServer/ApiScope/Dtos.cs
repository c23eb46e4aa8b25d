// Stand-in for the IdentityServer API scope DTOs (the members the pages use).
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;

public class GetApiScopeListInput : PagedResultRequestDto
{
    public string? Filter { get; set; }
}

public class ApiScopeWithDetailsDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Required { get; set; }
    public bool Emphasize { get; set; }
    public bool ShowInDiscoveryDocument { get; set; }
    public List<ApiScopeClaimDto> UserClaims { get; set; } = [];
    public List<ApiScopePropertyDto> Properties { get; set; } = [];
}

public class UpdateApiScopeDto
{
    public string DisplayName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    public bool Required { get; set; }
    public bool Emphasize { get; set; }
    public bool ShowInDiscoveryDocument { get; set; }
    public List<ApiScopeClaimDto> UserClaims { get; set; } = [];
    public List<ApiScopePropertyDto>? Properties { get; set; }
}

public class CreateApiScopeDto : UpdateApiScopeDto
{
    public string Name { get; set; } = string.Empty;
}

public class ApiScopeClaimDto
{
    public string Type { get; set; } = string.Empty;
}

public class ApiScopePropertyDto
{
    public string? Key { get; set; }
    public string? Value { get; set; }
}
