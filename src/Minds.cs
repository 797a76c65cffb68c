/*
 * JSON shapes for the mind asset; the used flag is left out of JSON and is tracked only at
 * runtime.
 */
using System.Collections.Generic;

[System.Serializable]
public class Think
{
	public string id;
	public string text;

	[System.NonSerialized]
	public bool used;
}

[System.Serializable]
public class Speech
{
	public string id;
	public string text;

	[System.NonSerialized]
	public bool used;
}

[System.Serializable]
public class Minds
{
	public List<Think> think;
	public List<Speech> speech;
}
