/*
 * Object collection scope: All (0), Volume or Children.
 */
namespace UnityEngine.AI
{
	public enum CollectObjects
	{
		All,
		Volume,
		Children
	}
}
