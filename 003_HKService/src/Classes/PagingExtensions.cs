/*
 * Pages a sequence by 1-based page number: page 3 with size 50 skips 100 items and takes the next
 * 50, items 101 to 150.
 */
using System.Collections.Generic;
using System.Linq;

namespace HKService.Classes
{
    public static class PagingExtensions
    {
        public static IQueryable<TSource> Page<TSource>(
            this IQueryable<TSource> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }

        public static IEnumerable<TSource> Page<TSource>(
            this IEnumerable<TSource> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }
    }
}
