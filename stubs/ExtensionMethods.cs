// Replacement for the outside SST library, which is not served: its query helpers and paging.
using System.Linq.Expressions;

namespace SST.ExtensionMethods
{
    public static class QueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
            => condition ? query.Where(predicate) : query;
    }
}

namespace SST.ExtensionMethods.Paging
{
    public class PagingRequest
    {
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }

    public class PagingResult<T>
    {
        public List<T> Items { get; set; } = [];
        public int TotalCount { get; set; }
    }

    public static class PagingExtensions
    {
        public static PagingResult<T> ToPagingResult<T>(this IQueryable<T> query, PagingRequest request) => new()
        {
            TotalCount = query.Count(),
            Items = query.Skip((request.PageNumber - 1) * request.PageSize).Take(request.PageSize).ToList()
        };
    }
}
