/*
 * On each perform RPC, fires the Animator's Activate trigger and loops a sound on the assigned
 * object through a Sound component that Start finds or adds.
 */
using Transport;
using UnityEngine;

public class AntennaAnimationHelper : UsableCmdRpc
{
	[SerializeField]
	private GameObject m_AntennaSoundObject;
	private Sound sound;

	private void Start()
	{
		sound = GetComponent<Sound>();
		if (!sound)
			sound = gameObject.AddComponent<Sound>();
	}

	protected override void ReceivePerformRpc(UsablePerformRpc rpc)
	{
		GetComponent<Animator>().SetTrigger("Activate");
		sound.LocalLoop(m_AntennaSoundObject, "GeneratorSmallWork", 10f);
	}
}
