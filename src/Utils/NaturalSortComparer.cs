/*
 * Orders strings naturally, comparing each digit run by value and any other character one at a
 * time, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace HMI
{
	/// <summary>
	/// Compares strings with their digit runs as numbers, so main2 comes before main10.
	/// </summary>
	public class NaturalSortComparer<T> : IComparer<T>
	{
		readonly bool ascending;

		public NaturalSortComparer(bool ascending)
		{
			this.ascending = ascending;
		}

		public int Compare(T x, T y)
		{
			string a = x == null ? "" : x.ToString(), b = y == null ? "" : y.ToString();
			int i = 0, j = 0, result = 0;
			while (result == 0 && i < a.Length && j < b.Length) {
				if (char.IsDigit(a[i]) && char.IsDigit(b[j])) {
					int si = i, sj = j;
					while (i < a.Length && char.IsDigit(a[i])) i++;
					while (j < b.Length && char.IsDigit(b[j])) j++;
					// Leading zeros are trimmed, so the shorter run is the smaller number ("9"
					// against "10" compares lengths 1 and 2); runs of equal length compare digit
					// by digit.
					string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
					result = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
				} else {
					result = string.Compare(a[i].ToString(), b[j].ToString(), StringComparison.OrdinalIgnoreCase);
					i++;
					j++;
				}
			}
			if (result == 0)
				result = (a.Length - i).CompareTo(b.Length - j);
			return ascending ? result : -result;
		}
	}
}
