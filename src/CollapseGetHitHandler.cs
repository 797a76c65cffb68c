/*
 * Listens for get-hit commands once initialised and destroys the sibling Collapse component, but
 * only on the authority and only for "Missile" hits.
 */
using NetObjects;
using SideQuest1;
using Transport;
using UnityEngine;

public class CollapseGetHitHandler : NetBehaviourWithoutData
{
	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);

		Identity.RegisterCommandHandler<ObjModelGetHitCmd>(ReciveGetHitCmd);
	}

	protected void ReciveGetHitCmd(ObjModelGetHitCmd cmd)
	{
		if(!HasAuthority || cmd.ItemId != "Missile")
		{
			return;
		}

		GetComponent<Collapse>().Destroy();
	}
}
