/*
 * Swaps two list items in place. If either index is out of range, the call silently does nothing.
 */
using System;
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes.ExtensionMethods
{
    public static class ListSwap
    {
		public static void Swap<T>(this List<T> list, int indexFirst, int indexSecond)
		{
			if (indexFirst >= 0 &&
				indexFirst < list.Count &&
				indexSecond >= 0 &&
				indexSecond < list.Count)
			{
				T tmp = list[indexFirst];
				list[indexFirst] = list[indexSecond];
				list[indexSecond] = tmp;
			}
		}
	}
}
