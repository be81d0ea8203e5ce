/*
 * Chooses OrderBy or OrderByDescending from a sort direction, so callers sort on one key either
 * way.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

internal static class QueryExtensions
{
    /// <summary>
    /// Any direction other than Ascending sorts descending.
    /// </summary>
    public static IOrderedQueryable<TSource> OrderByDirection<TSource, TKey>(this IQueryable<TSource> query, Expression<Func<TSource, TKey>> keySelector, SortDirection sortDirection)
        => sortDirection == SortDirection.Ascending ? query.OrderBy(keySelector) : query.OrderByDescending(keySelector);
}
