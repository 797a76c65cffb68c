/*
 * Shows a building as a hologram of its owner's player character. When the view is prepared, the
 * owner's PlayerInfo is found by matching OwnerUID. Every configured mesh is hidden, then only the
 * mesh whose Character matches the owner is shown. On death the current mesh is hidden and a
 * three-second disappearing coroutine starts. Construction plays the build sound and first
 * animation, then enables the area once that animation's length has elapsed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetObjects
{
	[System.Serializable]
	public class PlayerHologramMesh
	{
		public PlayerCharacter Character;

		public GameObject MeshObject;
	}

	public class HologramTrap : Building
	{
		[SerializeField]
		private List<PlayerHologramMesh> m_PlayerHolograms;

		private GameObject m_CurrentHologram;

		public override void PrepareView()
		{
			base.PrepareView();
			UpdateHologramMesh();
		}

		protected override void HandleDeadState(bool dead)
		{
			base.HandleDeadState(dead);
			if (dead)
			{
				if (m_CurrentHologram != null)
				{
					m_CurrentHologram.SetActive(value: false);
				}
				StartCoroutine(Disappearing(3f));
			}
		}

		private void UpdateHologramMesh()
		{
			PlayerCharacter ownerCharacter = (from inf in Locator.ObjectCreator.DirectorReplica.PlayerInfos
				where (uint)inf.PlayerUID == (uint)base.Data.OwnerUID
				select inf).FirstOrDefault().PlayerCharacter;
			DisableAllMeshes();
			// If no entry matches the owner's character, m_CurrentHologram becomes null and every
			// mesh stays hidden.
			m_CurrentHologram = m_PlayerHolograms.FirstOrDefault((PlayerHologramMesh m) => m.Character == ownerCharacter)?.MeshObject;
			if (m_CurrentHologram != null)
			{
				m_CurrentHologram.SetActive(value: true);
			}
		}

		private void DisableAllMeshes()
		{
			foreach (PlayerHologramMesh playerHologram in m_PlayerHolograms)
			{
				playerHologram.MeshObject.SetActive(value: false);
			}
		}

		public override IEnumerator Construction()
		{
			Sound.CmdPlay(SoundType.BuildObject, 10f, false, true);
			if (CurrentAnimator.runtimeAnimatorController != null)
			{
				CurrentAnimator.Play(0);
			}
			// The wait uses the length of whatever state layer 0 is in after Play(0), so the area
			// switches on only after the build animation.
			yield return new WaitForSeconds(CurrentAnimator.GetCurrentAnimatorStateInfo(0).length);
			if (Area != null)
			{
				Area.enabled = true;
			}
		}
	}
}
