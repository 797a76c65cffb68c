/*
 * Contract for actors that hold stats and object model data and that manage effects, auras and hit
 * effects, with stun and light toggles.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IActor : IObjectModel, IStatHolder
{
	void CmdAddAura(string effectId, float range, AuraTarget target);

	void CmdRemoveAura(string effectId);

	void CmdClearAuras();

	void CmdAddEffect(string effectId, bool dontStack = false);

	void CmdFinishEffect(string effectId);

	void CmdActivateEffect(string effectId, bool active);

	/// <summary>
	/// The add flag chooses between adding and removing, and the activation and target pair is the
	/// same one that GetHitEffects takes to read hit effects back.
	/// </summary>
	void CmdAddOrRemoveHitEffect(HitEffect hitEffect, HitEffectActivation activation, HitEffectTarget target, bool add);

	IEnumerable<Effect> Effects { get; }

	bool HasEffect(string effectId);

	IEnumerable<HitEffect> GetHitEffects(HitEffectActivation activation, HitEffectTarget target);

	Color GetColor(StatType type);

	float GetDelta(StatType type);

	void AuthStun(float duration);

	void AuthSetFlashLightEnabled(bool value);

	void AuthSetCaveDiamondEnabled(bool value);

	void AuthSetHeaterEnabled(bool value, string lightId = null);
}
