/*
 * A trap that arms after a delay, fires on the first living actor to enter its trigger, and then
 * disappears. Awake adds a rim-light shining to every renderer whose object name lacks Particle.
 * Active toggles those shinings and the component's enabled flag, which OnTriggerEnter uses as the
 * armed check. Only the authority side applies the effect, plays animation and sound, and counts
 * rabbit catches toward an achievement.
 */
using System.Collections;
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;

public class Trap : Buildable
{
	public bool hasParticles;

	private float activationTime = 3f;

	private float disappearingTime = 2f;

	private Color shiningColor = new Color(0.5f, 0f, 0f, 0f);

	private List<RimLightShining> shinings;

	private NetAnimatorBehaviour CurrentNetAnimator;

	protected override void Awake()
	{
		base.Awake();
		shinings = new List<RimLightShining>();
		Renderer[] componentsInChildren = this.GetComponentsInChildren<Renderer>();
		CurrentNetAnimator = this.GetComponent<NetAnimatorBehaviour>();
		Renderer[] array = componentsInChildren;
		foreach (Renderer val in array)
		{
			if ((val.gameObject).name.Contains("Particle"))
			{
				continue;
			}
			shinings.Add(val.gameObject.AddComponent<RimLightShining>());
		}
		foreach (RimLightShining shining in shinings)
		{
			shining.color = shiningColor;
		}
	}

	private void Active(bool active)
	{
		foreach (RimLightShining shining in shinings)
		{
			if (active)
			{
				shining.Play();
			}
			else
			{
				shining.Stop();
			}
		}
		this.enabled = active;
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		Active(true);
	}

	public override void PrepareView()
	{
		base.PrepareView();
		// Disarmed here and rearmed by Activation after activationTime seconds, 3 by default.
		this.enabled = false;
		this.StartCoroutine(Activation());
	}

	private IEnumerator Activation()
	{
		yield return new WaitForSeconds(activationTime);
		Active(true);
		if (hasParticles)
		{
			(this.transform.Find("IdleParticle")).GetComponent<ParticleSystem>().Play();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		IActor component = other.GetComponent<IActor>();
		// Counted whenever a rabbit enters, before and apart from the armed check below.
		if (component != null && component.id != null && component.id == "Rabbit" && HasAuthority)
		{
			this.Broadcast<AchievCounterUpdatedCmd>(new AchievCounterUpdatedCmd
			{
				AchievType = AchievementType.RABBITTRAP
			});
		}
		if (this.enabled && component != null && !component.Dead)
		{
			this.StartCoroutine(Attacking());
			// Disarming at once means later triggers during the attack coroutine do nothing.
			Active(false);
			if (HasAuthority)
			{
				component.CmdAddEffect(id, false);
			}
		}
	}

	private IEnumerator Attacking()
	{
		if (HasAuthority)
		{
			CurrentNetAnimator.SetTrigger("Attack");
			this.Sound.CmdPlay(SoundType.TrapAttack, 10f, false, true);
		}
		if (this.GetComponent<ItemUsable>() != null)
		{
			(this.GetComponent<ItemUsable>()).enabled = false;
		}
		if (hasParticles)
		{
			(this.transform.Find("AttackParticle")).GetComponent<ParticleSystem>().Play();
		}
		// Waits half the length of the current state on animator layer 0, then runs Disappearing
		// over disappearingTime, 2 seconds by default.
		yield return new WaitForSeconds(CurrentAnimator.GetCurrentAnimatorStateInfo(0).length / 2f);
		yield return Disappearing(disappearingTime);
	}
}
