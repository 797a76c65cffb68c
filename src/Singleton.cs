/*
 * Lazily creates one shared T with new on the first GetInstance. ShutDown resets it to default, so
 * the next call creates a fresh one.
 */
using System;
using UnityEngine;

public class Singleton<T> where T:new()
{
	private static T instance;

	[Obsolete("Use ObjectLocator instead")]
	public static T GetInstance()
	{
		if( instance != null )
		{
			return instance;
		}
		
		var newObj = new T();
		instance = newObj;

		return newObj;
	}

	public static bool IsInstance()
	{
		return instance != null;
	}

	public static void ShutDown()
	{
		instance = default(T);
	}
}
