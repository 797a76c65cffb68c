/*
 * Drives a cut-scene clone of the player. Its methods fire a gun effect, play the death burst that
 * starts the sentinel, sink the clone, show subtitles and finally open the end-of-part window.
 * SetLocalPlayer must be called before PlayMusic's delayed ending runs, because that ending uses
 * the stored window callback and player UID.
 */
using System;
using System.Collections;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace OldTerminal
{
	public class PlayerClone : MonoBehaviour
	{
		public CutScene cutScene;

		public ParticleSystem gunParticle;

		public Light gunLight;

		public ParticleSystem deathParticle;

		public SubtitlesArea subtitlesArea;

		private UID localPlayerUID;

		private Action<OpenWindowCmd> openWindowSendCommand;

		private Sound sound;

		private float lifeTime;

		private void Start()
		{
			sound = base.gameObject.AddComponent<Sound>();
			gunLight.enabled = false;
			if (!sound)
			{
				sound = base.gameObject.AddComponent<Sound>();
			}
		}

		public void SetLocalPlayer(Action<OpenWindowCmd> openWindow, UID player)
		{
			localPlayerUID = player;
			openWindowSendCommand = openWindow;
		}

		public void PlayerSuicide()
		{
			sound.CmdPlay("BerettaFire", 25f, true);
			gunParticle.Play();
			// The gun light flashes for 0.1 s.
			StartCoroutine(GunLight());
		}

		public void EndOfDeath()
		{
			BackgroundSound.instance.PlaySound("Boom");
			sound.LocalPlay(deathParticle.gameObject, "SentinelBoomAppearance", 35f);
			deathParticle.Play();
			StartCoroutine(SentinelAwake());
		}

		private IEnumerator SentinelAwake()
		{
			// Sentinel actions start 1.4 s after the burst, and the particles stop 1 s after that.
			yield return new WaitForSeconds(1.4f);
			cutScene.StartSentinelActions();
			yield return new WaitForSeconds(1f);
			deathParticle.Stop();
		}

		private IEnumerator GunLight()
		{
			gunLight.enabled = true;
			yield return new WaitForSeconds(0.1f);
			gunLight.enabled = false;
		}

		public void Invise()
		{
			StartCoroutine(GoDown());
		}

		private IEnumerator GoDown()
		{
			// 1000 fixed steps of 0.02 units sink the clone 20 units, about 20 s at a 0.02 s fixed
			// timestep.
			for (int i = 0; i < 1000; i++)
			{
				Vector3 position = base.gameObject.transform.position;
				position.y -= 0.02f;
				base.gameObject.transform.position = position;
				yield return new WaitForFixedUpdate();
			}
			deathParticle.Stop();
		}

		private void SayBeforeDeath()
		{
			// Each subtitle lasts 1.8 s, and the second is sent once the first's time has passed.
			lifeTime = 1.8f;
			StartCoroutine(Say());
		}

		private IEnumerator Say()
		{
			// Each subtitle is skipped if no local player is present at that moment.
			if (subtitlesArea.LocalPlayer != null)
			{
				subtitlesArea.LocalPlayer.SendCommand(new ShowSubtitlesCmd
				{
					Text = "Dialog:MSentinel:Msg1",
					Time = lifeTime
				});
			}
			yield return new WaitForSeconds(lifeTime);
			if (subtitlesArea.LocalPlayer != null)
			{
				subtitlesArea.LocalPlayer.SendCommand(new ShowSubtitlesCmd
				{
					Text = "Dialog:MSentinel:Msg2",
					Time = lifeTime
				});
			}
		}

		public void PlayMusic()
		{
			StartCoroutine(ShowEndingMessage());
		}

		private IEnumerator ShowEndingMessage()
		{
			// The sound, window and quest event all wait 31.5 s after PlayMusic.
			yield return new WaitForSeconds(31.5f);
			BackgroundSound.instance.PlaySound("Sonar");
			// WindowOwner is UID.Invalid, so the window is tied to no object.
			openWindowSendCommand(new OpenWindowCmd
			{
				Receiver = (uint)localPlayerUID,
				WindowType = BrandNewUI.WindowType.EndOfPartOne,
				WindowOwner = UID.Invalid
			});
			QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "SentinelLeft");
		}
	}
}
