// Stand-in for the IdentityServer API resource application service, with its in-memory replacement.
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.IdentityServer.ApiResource.Dtos;

namespace Ixtetor.Galralin.IdentityServer.ApiResource;

public interface IApiResourceAppService
{
    Task<PagedResultDto<ApiResourceWithDetailsDto>> GetListAsync(GetApiResourceListInput input);

    Task<List<ApiResourceWithDetailsDto>> GetAllListAsync();

    Task<ApiResourceWithDetailsDto> GetAsync(Guid id);

    Task<ApiResourceWithDetailsDto> CreateAsync(CreateApiResourceDto input);

    Task<ApiResourceWithDetailsDto> UpdateAsync(Guid id, UpdateApiResourceDto input);

    Task DeleteAsync(Guid id);
}

public class InMemoryApiResourceAppService()
    : InMemoryAppService<ApiResourceWithDetailsDto>(x => [x.Name, x.DisplayName]), IApiResourceAppService
{
    public Task<PagedResultDto<ApiResourceWithDetailsDto>> GetListAsync(GetApiResourceListInput input) => GetPageAsync(input.Filter, input);

    public Task<ApiResourceWithDetailsDto> CreateAsync(CreateApiResourceDto input) => InsertAsync(ValuesOf(input));

    public Task<ApiResourceWithDetailsDto> UpdateAsync(Guid id, UpdateApiResourceDto input) => ReplaceAsync(id, ValuesOf(input));
}
