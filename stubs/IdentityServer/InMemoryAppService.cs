// Stand-in for the IdentityServer application services' storage: an in-memory list of one kind of
// item that lists, filters, pages, gets, creates, updates and deletes. Items are stored and handed
// out as copies, so callers never change what is stored.
using System.Text.Json;
using System.Text.Json.Nodes;
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityServer;

public abstract class InMemoryAppService<TDto>(Func<TDto, string?[]> searchedFields)
    where TDto : class, IEntityDto<Guid>, new()
{
    private readonly List<TDto> _items = [];

    public Task<List<TDto>> GetAllListAsync()
    {
        lock (_items)
        {
            return Task.FromResult(_items.Select(Copy).ToList());
        }
    }

    public Task<TDto> GetAsync(Guid id)
    {
        lock (_items)
        {
            return Task.FromResult(Copy(_items.Single(x => x.Id == id)));
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (_items)
        {
            _items.RemoveAll(x => x.Id == id);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Items whose searched fields contain the filter, ignoring case; the page asked for, with the
    /// count of all matches.
    /// </summary>
    protected Task<PagedResultDto<TDto>> GetPageAsync(string? filter, PagedResultRequestDto page)
    {
        lock (_items)
        {
            var matches = _items
                .Where(x => string.IsNullOrWhiteSpace(filter)
                            || searchedFields(x).Any(field => field?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true))
                .ToList();
            var items = matches.Skip(page.SkipCount).Take(page.MaxResultCount).Select(Copy).ToList();
            return Task.FromResult(new PagedResultDto<TDto>(matches.Count, items));
        }
    }

    /// <summary>
    /// Stores a new item under a new id, taking every value whose name the item has.
    /// </summary>
    protected Task<TDto> InsertAsync(JsonObject values)
    {
        var item = Merge(new TDto { Id = Guid.NewGuid() }, values);
        lock (_items)
        {
            _items.Add(item);
        }

        return Task.FromResult(Copy(item));
    }

    /// <summary>
    /// Replaces the stored item's values with every value of the same name that is sent.
    /// </summary>
    protected Task<TDto> ReplaceAsync(Guid id, JsonObject values)
    {
        lock (_items)
        {
            var index = _items.FindIndex(x => x.Id == id);
            if (index < 0)
            {
                throw new KeyNotFoundException($"There is no {typeof(TDto).Name} with id {id}.");
            }

            _items[index] = Merge(_items[index], values);
            return Task.FromResult(Copy(_items[index]));
        }
    }

    protected static JsonObject ValuesOf(object input) => JsonSerializer.SerializeToNode(input, input.GetType())!.AsObject();

    private static TDto Merge(TDto item, JsonObject values)
    {
        var merged = ValuesOf(item);
        foreach (var (name, value) in values)
        {
            if (name != nameof(IEntityDto<Guid>.Id) && merged.ContainsKey(name))
            {
                merged[name] = value?.DeepClone();
            }
        }

        return merged.Deserialize<TDto>()!;
    }

    private static TDto Copy(TDto item) => ValuesOf(item).Deserialize<TDto>()!;
}
