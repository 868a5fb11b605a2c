// Stand-in for the DLinq preview's System.Query: IQueryable<T> and the Where / Single operators DbStorageManager uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Query
{
	/// <summary>
	/// This stub's IQueryable adds nothing to IEnumerable, unlike the library's, which also carries
	/// the query's expression.
	/// </summary>
	public interface IQueryable<T> : IEnumerable<T>
	{
	}

	public static class QueryExtensions
	{
		class Query<T> : IQueryable<T>
		{
			IEnumerable<T> _source;
			Func<T, bool> _predicate;

			public Query(IEnumerable<T> source, Func<T, bool> predicate)
			{
				_source = source;
				_predicate = predicate;
			}

			public IEnumerator<T> GetEnumerator()
			{
				foreach (T item in _source)
					if (_predicate(item))
						yield return item;
			}

			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		}

		public static IQueryable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (predicate == null)
				throw new ArgumentNullException("predicate");
			return new Query<T>(source, predicate);
		}

		public static T Single<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (predicate == null)
				throw new ArgumentNullException("predicate");
			T found = default(T);
			int count = 0;
			foreach (T item in source)
			{
				if (!predicate(item))
					continue;
				if (++count > 1)
					throw new InvalidOperationException("More than one element matches.");
				found = item;
			}
			if (count == 0)
				throw new InvalidOperationException("No element matches.");
			return found;
		}
	}
}
