// Stand-in for the IdentityServer identity resource application service, with its in-memory replacement.
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.IdentityServer.IdentityResource.Dtos;

namespace Ixtetor.Galralin.IdentityServer.IdentityResource;

public interface IIdentityResourceAppService
{
    Task<PagedResultDto<IdentityResourceWithDetailsDto>> GetListAsync(GetIdentityResourceListInput input);

    Task<List<IdentityResourceWithDetailsDto>> GetAllListAsync();

    Task<IdentityResourceWithDetailsDto> GetAsync(Guid id);

    Task<IdentityResourceWithDetailsDto> CreateAsync(CreateIdentityResourceDto input);

    Task<IdentityResourceWithDetailsDto> UpdateAsync(Guid id, UpdateIdentityResourceDto input);

    Task DeleteAsync(Guid id);

    Task CreateStandardResourcesAsync();
}

public class InMemoryIdentityResourceAppService()
    : InMemoryAppService<IdentityResourceWithDetailsDto>(x => [x.Name, x.DisplayName]), IIdentityResourceAppService
{
    /// <summary>
    /// The OpenID Connect standard scopes and the claim types each of them asks for.
    /// </summary>
    private static readonly (string Name, string DisplayName, bool Required, string[] Claims)[] StandardResources =
    [
        ("openid", "Your user identifier", true, ["sub"]),
        ("profile", "User profile", false,
        [
            "name", "family_name", "given_name", "middle_name", "nickname", "preferred_username",
            "profile", "picture", "website", "gender", "birthdate", "zoneinfo", "locale", "updated_at"
        ]),
        ("email", "Your email address", false, ["email", "email_verified"]),
        ("address", "Your postal address", false, ["address"]),
        ("phone", "Your phone number", false, ["phone_number", "phone_number_verified"])
    ];

    public Task<PagedResultDto<IdentityResourceWithDetailsDto>> GetListAsync(GetIdentityResourceListInput input) => GetPageAsync(input.Filter, input);

    public Task<IdentityResourceWithDetailsDto> CreateAsync(CreateIdentityResourceDto input) => InsertAsync(ValuesOf(input));

    public Task<IdentityResourceWithDetailsDto> UpdateAsync(Guid id, UpdateIdentityResourceDto input) => ReplaceAsync(id, ValuesOf(input));

    /// <summary>
    /// Adds each standard resource whose name does not exist yet.
    /// </summary>
    public async Task CreateStandardResourcesAsync()
    {
        var existing = (await GetAllListAsync()).Select(x => x.Name).ToHashSet();
        foreach (var resource in StandardResources.Where(x => !existing.Contains(x.Name)))
        {
            await CreateAsync(new CreateIdentityResourceDto
            {
                Name = resource.Name,
                DisplayName = resource.DisplayName,
                Enabled = true,
                Required = resource.Required,
                ShowInDiscoveryDocument = true,
                UserClaims = resource.Claims.Select(x => new IdentityResourceClaimDto { Type = x }).ToList()
            });
        }
    }
}
