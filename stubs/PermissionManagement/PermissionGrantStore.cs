// Stand-in for the Galralin permission management store: the permissions granted to each provider name and key, in memory.
using System.Collections.Concurrent;

namespace Ixtetor.Galralin.PermissionManagement;

public class PermissionGrantStore
{
    private readonly ConcurrentDictionary<(string ProviderName, string ProviderKey), HashSet<string>> _grants = new();

    /// <summary>
    /// A copy of the pair's grants, which the caller may change freely.
    /// </summary>
    public HashSet<string> Get(string providerName, string providerKey)
    {
        return _grants.TryGetValue((providerName, providerKey), out var granted) ? granted.ToHashSet() : [];
    }

    public void Set(string providerName, string providerKey, IEnumerable<string> granted)
    {
        _grants[(providerName, providerKey)] = granted.ToHashSet();
    }
}
