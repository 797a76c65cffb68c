/*
 * Returns the first item component wrapper of type T, in list order. If none matches it returns
 * default, which is null for reference types.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ItemModelExtensions
	{
		public static T GetItemComponent<T>(this IItemModel itemModel) where T : IItemComponentWrapper
		{
			for (int i = 0; i < itemModel.ItemComponents.Count; i++)
			{
				T component;
				IItemComponentWrapper wrapper;
				if ((wrapper = itemModel.ItemComponents[i]) is T)
				{
					component = (T)wrapper;
					return component;
				}
			}
			return default(T);
		}
	}
