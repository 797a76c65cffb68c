/*
 * Mirrors an item's explosive countdown onto fuse particles each frame, starting them when the
 * countdown begins and stopping them when it ends. Play is only called on a change, so the
 * particles do not restart every frame.
 */
using UnityEngine;

[RequireComponent(typeof(IItemModelSimplest))]
public class DynamiteVisualState : MonoBehaviour
{
	[SerializeField]
	private ParticleSystem m_FuzeParticles;

	private IItemModelSimplest Model;

	private void Awake()
	{
		Model = GetComponent<IItemModelSimplest>();
	}

	private void Update()
	{
		if (Model.Item == null)
		{
			return;
		}
		bool countdownInProgress = Model.Item.GetComponent<ExplosiveItemComponent>().CountdownInProgress;
		if (countdownInProgress && !m_FuzeParticles.isPlaying)
		{
			m_FuzeParticles.Play(true);
		}
		if (!countdownInProgress && m_FuzeParticles.isPlaying)
		{
			m_FuzeParticles.Stop();
		}
	}
}
