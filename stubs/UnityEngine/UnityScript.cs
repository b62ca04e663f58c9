// Stands in for UnityScript's runtime library (not rebuilt here), with only what the game's scripts use.
using System.Collections.Generic;
using System.Globalization;

namespace UnityScript.Lang
{
	public class Array
	{
		private List<object> items = new List<object>();

		public int length { get { return items.Count; } }

		// Setting the item at index length appends it.
		public object this[int index]
		{
			get { return items[index]; }
			set
			{
				if (index == items.Count) items.Add(value);
				else items[index] = value;
			}
		}
	}

	public static class UnityBuiltins
	{
		// Text that is not a number throws FormatException.
		public static int parseInt(string value) { return int.Parse(value, CultureInfo.InvariantCulture); }
		public static float parseFloat(string value) { return float.Parse(value, CultureInfo.InvariantCulture); }
	}
}
