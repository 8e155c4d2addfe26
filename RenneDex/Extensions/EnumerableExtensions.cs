using System;
using System.Collections.Generic;
using System.Linq;

namespace RenneDex.Extensions
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Method for shuffle enumerable T consisting elements.
		/// </summary>
		/// <typeparam name="T">Type of element</typeparam>
		/// <param name="source">Source</param>
		/// <param name="rng">Random</param>
		/// <returns>Shuffled enumerate source</returns>
		public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
		{
			if (rng == null)
				throw new ArgumentNullException(nameof(rng));

			var elements = source.ToArray();
			for (var i = elements.Length - 1; i >= 0; i--)
			{
				var swapIndex = rng.Next(i + 1);
				yield return elements[swapIndex];
				elements[swapIndex] = elements[i];
			}
		}

		/// <summary>
		/// Add range method for dictionary object. 
		/// </summary>
		/// <typeparam name="TKey">Type of key</typeparam>
		/// <typeparam name="TValue">Type of value</typeparam>
		/// <param name="source">Dictionary object</param>
		/// <param name="elements">Dictionary object to add</param>
		/// <returns>Source dictionary object</returns>
		public static IDictionary<TKey, TValue> AddRange<TKey, TValue>(this IDictionary<TKey, TValue> source,
			IDictionary<TKey, TValue> elements)
		{
			foreach (var item in elements)
			{
				source[item.Key] = item.Value;
			}

			return source;
		}

		/// <summary>
		/// Add range method for collection
		/// </summary>
		/// <typeparam name="T">Type of collection</typeparam>
		/// <param name="source">Source collection</param>
		/// <param name="elements">Elements to add IEnumerable collection</param>
		/// <returns>Source collection</returns>
		public static ICollection<T> AddRange<T>(this ICollection<T> source, IEnumerable<T> elements)
		{
			foreach (var item in elements)
			{
				source.Add(item);
			}

			return source;
		}
	}
}
