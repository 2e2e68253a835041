/*
 * In-place helpers for List<T>: removing adjacent duplicates, removing from one list every item
 * that also appears in a second list, and shuffling with a caller-supplied Random. Each loop walks
 * from the end, so RemoveAt only shifts items that have already been visited.
 */
using System;
using System.Collections.Generic;

namespace BrinoNor.Algoritms
{
	public static class List
	{
		public static void RemoveDuplicates<T>(List<T> list) where T : IEquatable<T>
		{
			// Compares each item with its left neighbour only, so [1,1,2,1] becomes [1,2,1]; sort
			// the list first to remove every duplicate. Lists with fewer than two items are left
			// unchanged.
			for (int i = list.Count - 1; i >= 1; i--)
			{
				if (list[i].Equals(list[i - 1]))
				{
					list.RemoveAt(i);
				}
			}
		}
		public static void RemoveDuplicates<T>(List<T> list, IEqualityComparer<T> comparer)
		{
			for (int i = list.Count - 1; i >= 1; i--)
			{
				if (comparer.Equals(list[i], list[i - 1]))
				{
					list.RemoveAt(i);
				}
			}
		}
		public static void RemoveDuplicates<T>(List<T> list, Comparison<T> comparer)
		{
			for (int i = list.Count - 1; i >= 1; i--)
			{
				if (comparer(list[i], list[i - 1]) == 0)
				{
					list.RemoveAt(i);
				}
			}
		}

		public static void RemoveBFromA<T>(List<T> a, List<T> b) where T : IEquatable<T>
		{
			// Each item of a is tested against b from the end, and the break stops the scan after
			// the first match. The cost is a.Count × b.Count comparisons.
			for (int i = a.Count - 1; i >= 0; i--) {
				for (int j = b.Count - 1; j >= 0; j--) {
					if (a[i].Equals(b[j])) {
						a.RemoveAt(i);
						break;
					}
				}
			}
		}
		public static void RemoveBFromA<T>(List<T> a, List<T> b, Comparison<T> comparer)
		{
			// A null or empty b returns at once and leaves a unchanged.
			if (b == null || b.Count == 0)
			{
				return;
			}
			for (int i = a.Count - 1; i >= 0; i--)
			{
				for (int j = b.Count - 1; j >= 0; j--)
				{
					if (comparer(a[i], b[j]) == 0)
					{
						a.RemoveAt(i);
						break;
					}
				}
			}
		}
		public static void RemoveBFromA<T>(List<T> a, List<T> b, IEqualityComparer<T> comparer)
		{
			if (b == null || b.Count == 0)
			{
				return;
			}
			for (int i = a.Count - 1; i >= 0; i--)
			{
				for (int j = b.Count - 1; j >= 0; j--)
				{
					if (comparer.Equals(a[i], b[j]))
					{
						a.RemoveAt(i);
						break;
					}
				}
			}
		}
		public static void Shuffle<T>(List<T> list, Random rnd)
		{
			for (int a = 0; a < list.Count; a++)
			{
				// b is drawn from a through Count-1, so each slot takes a uniformly chosen element
				// from those not yet placed (Fisher–Yates). When b equals a, the item stays where
				// it is.
				int b = rnd.Next(list.Count - a) + a;
				T c = list[a];
				list[a] = list[b];
				list[b] = c;
			}
		}
	}
}
