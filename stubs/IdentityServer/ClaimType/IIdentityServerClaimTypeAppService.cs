// Stand-in for the IdentityServer claim type service, with its replacement that reads the standard
// claim names from claim-types.txt.
using System.Reflection;
using Ixtetor.Galralin.IdentityServer.ClaimType.Dtos;

namespace Ixtetor.Galralin.IdentityServer.ClaimType;

public interface IIdentityServerClaimTypeAppService
{
    Task<List<IdentityClaimTypeDto>> GetListAsync();
}

public class InMemoryIdentityServerClaimTypeAppService : IIdentityServerClaimTypeAppService
{
    private readonly List<string> _names = ReadNames();

    public Task<List<IdentityClaimTypeDto>> GetListAsync()
    {
        return Task.FromResult(_names.Select(name => new IdentityClaimTypeDto { Name = name }).ToList());
    }

    private static List<string> ReadNames()
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("claim-types.txt")!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }
}
