// Stand-in for the IdentityServer claim type DTO.
namespace Ixtetor.Galralin.IdentityServer.ClaimType.Dtos;

public class IdentityClaimTypeDto
{
    public string Name { get; set; } = string.Empty;
}
