/*
 * Pages a sequence with a one-based page number: page 3 with pageSize 20 skips 40 items and takes
 * the next 20.
 */
using System.Linq;
using System.Collections.Generic;

namespace ZendeTra.HelpClasses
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
