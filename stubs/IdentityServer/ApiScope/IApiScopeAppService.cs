// Stand-in for the IdentityServer API scope application service, with its in-memory replacement.
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.IdentityServer.ApiScope.Dtos;

namespace Ixtetor.Galralin.IdentityServer.ApiScope;

public interface IApiScopeAppService
{
    Task<PagedResultDto<ApiScopeWithDetailsDto>> GetListAsync(GetApiScopeListInput input);

    Task<List<ApiScopeWithDetailsDto>> GetAllListAsync();

    Task<ApiScopeWithDetailsDto> GetAsync(Guid id);

    Task<ApiScopeWithDetailsDto> CreateAsync(CreateApiScopeDto input);

    Task<ApiScopeWithDetailsDto> UpdateAsync(Guid id, UpdateApiScopeDto input);

    Task DeleteAsync(Guid id);
}

public class InMemoryApiScopeAppService()
    : InMemoryAppService<ApiScopeWithDetailsDto>(x => [x.Name, x.DisplayName]), IApiScopeAppService
{
    public Task<PagedResultDto<ApiScopeWithDetailsDto>> GetListAsync(GetApiScopeListInput input) => GetPageAsync(input.Filter, input);

    public Task<ApiScopeWithDetailsDto> CreateAsync(CreateApiScopeDto input) => InsertAsync(ValuesOf(input));

    public Task<ApiScopeWithDetailsDto> UpdateAsync(Guid id, UpdateApiScopeDto input) => ReplaceAsync(id, ValuesOf(input));
}
