// Stand-in for the IdentityServer identity resource DTOs (the members the pages use).
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;

public class GetIdentityResourceListInput : PagedResultRequestDto
{
    public string? Filter { get; set; }
}

public class IdentityResourceWithDetailsDto : EntityDto<Guid>
{
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Required { get; set; }
    public bool Emphasize { get; set; }
    public bool ShowInDiscoveryDocument { get; set; }
    public List<IdentityResourceClaimDto> UserClaims { get; set; } = [];
    public List<IdentityResourcePropertyDto> Properties { get; set; } = [];
}

public class CreateIdentityResourceDto
{
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    public bool Required { get; set; }
    public bool Emphasize { get; set; }
    public bool ShowInDiscoveryDocument { get; set; }
    public List<IdentityResourceClaimDto> UserClaims { get; set; } = [];
    public List<IdentityResourcePropertyDto>? Properties { get; set; }
}

public class UpdateIdentityResourceDto : CreateIdentityResourceDto;

public class IdentityResourceClaimDto
{
    public string Type { get; set; } = string.Empty;
}

public class IdentityResourcePropertyDto
{
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
