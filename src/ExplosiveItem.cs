/*
 * Network wrapper for the explosive component that forwards explode and resource commands to the
 * component's handlers. CmdExplode sends the explode command, which sets the fuse to zero.
 */
using Transport;
using UnityEngine;

[RequireComponent(typeof(Sound))]
public class ExplosiveItem : ItemComponentWrapper<ExplosiveItemComponent>, IExplosive
{
	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		Identity.RegisterCommandHandler<ObjectExplodeCmd>(delegate(ObjectExplodeCmd cmd)
		{
			RouteCommand(cmd);
		});
		Identity.RegisterCommandHandler<InvEatResourceCmd>(delegate(InvEatResourceCmd cmd)
		{
			RouteCommand(cmd);
		});
	}

	public void CmdExplode()
	{
		this.SendCommand<ObjectExplodeCmd>(new ObjectExplodeCmd());
	}
}
