/*
 * Searches a GameObject's hierarchy, in a chosen order, for components or interface
 * implementations, using lazy Transform sequences. SeekSequence yields the start transform and
 * then its ancestors and/or descendants according to SeekPriority, and the Find methods flatten
 * each transform's components. The single-result helpers take the first match, so enumeration
 * stops there. The class also offers a recursive layer change and get-or-add helpers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ComponentHelper
{
	public enum SeekPriority
	{
		ParentFirst,
		ChildrenFirst,
		ParentOnly,
		ChildrenOnly
	}

	/// <summary>
	/// Yields ancestors from the direct parent up to the root, not t itself.
	/// </summary>
	private static IEnumerable<Transform> ParentSequence(Transform t)
	{
		while (true)
		{
			t = t.parent;
			if (t == null)
			{
				break;
			}
			yield return t;
		}
	}

	/// <summary>
	/// Depth-first pre-order: for a child B with its own child C and a sibling D, the order is B,
	/// C, D.
	/// </summary>
	private static IEnumerable<Transform> ChildSequence(Transform t)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform kid = t.GetChild(i);
			if (!(kid == null))
			{
				yield return kid;
				foreach (Transform item in ChildSequence(kid))
				{
					yield return item;
				}
			}
		}
	}

	private static IEnumerable<Transform> SeekSequence(Transform t, SeekPriority priority)
	{
		// The start transform always comes first, even for ParentOnly and ChildrenOnly.
		yield return t;
		switch (priority)
		{
		case SeekPriority.ChildrenFirst:
		{
			foreach (Transform child in ChildSequence(t))
			{
				yield return child;
			}
			foreach (Transform parent in ParentSequence(t))
			{
				yield return parent;
			}
			break;
		}
		case SeekPriority.ParentFirst:
		{
			foreach (Transform parent in ParentSequence(t))
			{
				yield return parent;
			}
			foreach (Transform child in ChildSequence(t))
			{
				yield return child;
			}
			break;
		}
		case SeekPriority.ParentOnly:
		{
			foreach (Transform parent in ParentSequence(t))
			{
				yield return parent;
			}
			break;
		}
		case SeekPriority.ChildrenOnly:
		{
			foreach (Transform child in ChildSequence(t))
			{
				yield return child;
			}
			break;
		}
		}
	}

	private static IEnumerable<T> FindComponentsInSequence<T>(IEnumerable<Transform> sequence)
	{
		return from i in sequence.SelectMany((Transform i) => i.GetComponents<T>())
			where i != null
			select i;
	}

	private static IEnumerable<T> FindInterfacesInSequence<T>(IEnumerable<Transform> sequence)
	{
		// Filtering GetComponents<Component> with "is T" lets T be an interface, which the
		// Component-constrained methods cannot accept.
		return from i in sequence.SelectMany((Transform t) => from c in t.GetComponents<Component>()
				where c is T
				select c).Cast<T>()
			where i != null
			select i;
	}

	public static IEnumerable<T> FindInterfacesInGameObject<T>(GameObject gameObject, SeekPriority priority)
	{
		return FindInterfacesInSequence<T>(SeekSequence(gameObject.transform, priority));
	}

	public static IEnumerable<T> FindComponentsInGameObject<T>(GameObject gameObject, SeekPriority priority) where T : Component
	{
		return FindComponentsInSequence<T>(SeekSequence(gameObject.transform, priority));
	}

	public static T FindComponentInGameObject<T>(this GameObject gameObject, SeekPriority priority) where T : Component
	{
		return FindComponentsInGameObject<T>(gameObject, priority).FirstOrDefault();
	}

	public static T FindInterfaceInGameObject<T>(this GameObject gameObejct, SeekPriority priority)
	{
		return FindInterfacesInGameObject<T>(gameObejct, priority).FirstOrDefault();
	}

	/// <summary>
	/// Sets the layer on root, then recurses through every child so all descendants get it too.
	/// </summary>
	public static void ChangeLayer(Transform root, int layer)
	{
		root.gameObject.layer = layer;
		foreach (Transform item in root)
		{
			ChangeLayer(item, layer);
		}
	}

	public static T GetOrAddComponent<T>(this Component component) where T : Component
	{
		return component.gameObject.GetOrAddComponent<T>();
	}

	/// <summary>
	/// Adds a T only when none exists, so repeated calls return the same component.
	/// </summary>
	public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
	{
		T val = gameObject.GetComponent<T>();
		if (val == null)
		{
			val = gameObject.gameObject.AddComponent<T>();
		}
		return val;
	}
}
