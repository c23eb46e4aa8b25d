// Stand-in for the Galralin framework's application DTO bases.
namespace Ixtetor.Galralin.Application.Dtos;

public interface IEntityDto<TKey>
{
    TKey Id { get; set; }
}

public class EntityDto<TKey> : IEntityDto<TKey>
{
    public TKey Id { get; set; } = default!;
}

public class PagedResultRequestDto
{
    public int SkipCount { get; set; }

    public int MaxResultCount { get; set; } = 10;
}

public class PagedResultDto<T>(long totalCount, IReadOnlyList<T> items)
{
    public long TotalCount { get; } = totalCount;

    public IReadOnlyList<T> Items { get; } = items;
}
