/*
 * Initialises each KeyHint in the Inspector array with the player's mapping controller when this
 * behaviour starts. There is no per-frame or teardown work.
 */
using UnityEngine;
using BrandNewUI;

public class FakeBuildingHint : PlayerUIBehaviour
{
	[SerializeField]
	private KeyHint[] m_Hints;

	protected override void OnInit()
	{
		KeyHint[] hints = m_Hints;
		foreach (KeyHint keyHint in hints)
		{
			keyHint.Init(base.MappingController);
		}
	}

	protected override void OnUninit()
	{
	}

	protected override void OnUpdate()
	{
	}
}
