/*
 * A gate terminal that opens a set of doors. Performing in Active sends each door the Error state,
 * performs it, moves this terminal to NonActive and raises a quest event. The visual perform, and
 * Start when the saved state is already NonActive, play sparks and sound, turn the lights red with
 * random blinking, and after 1.5 s move the listed obstacles and box colliders to the Default
 * layer and disable them. Otherwise Start just turns the lights off.
 */
using System.Collections;
using KeyValueStorage;
using UnityEngine;
using UnityEngine.AI;

namespace SideQuest10
{
	public class GateLock : Terminal
	{
		[SerializeField]
		[Header("This terminal")]
		private ParticleSystem sparks;

		[SerializeField]
		private Door[] doors;

		[SerializeField]
		private Light[] lights;

		[SerializeField]
		private AudioSource audio;

		[SerializeField]
		private NavMeshObstacle[] updateArea;

		[SerializeField]
		private BoxCollider[] updateBoxArea;

		protected override void Start()
		{
			base.Start();
			// NonActive is the state left after the doors were opened, so the opened look is
			// restored on load.
			if (base.Data.State == TerminalState.NonActive)
			{
				Activate();
				return;
			}
			Light[] array = lights;
			foreach (Light light in array)
			{
				light.enabled = false;
			}
		}

		protected override void AuthPerformActive(UID sender)
		{
			base.AuthPerformActive(sender);
			Door[] array = doors;
			foreach (Door door in array)
			{
				door.SendSetStateCmd(TerminalState.Error);
				// Each door is performed with a null sender.
				door.Perform(null);
			}
			AuthSetState(TerminalState.NonActive);
			QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.QuestEvent, "S10GatesAreOpen");
		}

		protected override void VisualPerformActive(UID sender)
		{
			base.VisualPerformActive(sender);
			Activate();
		}

		private void Activate()
		{
			sparks.Play();
			Sound.CmdPlay("ElectricZap", 10f, true);
			audio.PlayWithLog();
			Light[] array = lights;
			foreach (Light light in array)
			{
				light.color = Color.red;
				light.enabled = true;
			}
			StartCoroutine(Blinking());
			StartCoroutine(UpdateArea());
		}

		private IEnumerator UpdateArea()
		{
			yield return new WaitForSeconds(1.5f);
			NavMeshObstacle[] obstacles = updateArea;
			foreach (NavMeshObstacle navMeshObstacle in obstacles)
			{
				navMeshObstacle.gameObject.layer = LayerMask.NameToLayer("Default");
				navMeshObstacle.enabled = false;
			}
			BoxCollider[] boxColliders = updateBoxArea;
			foreach (BoxCollider boxCollider in boxColliders)
			{
				boxCollider.gameObject.layer = LayerMask.NameToLayer("Default");
				boxCollider.enabled = false;
			}
		}

		private IEnumerator Blinking()
		{
			// Loops without end, updating every 0.1 s for as long as the coroutine runs.
			while (true)
			{
				Light[] array = lights;
				foreach (Light light in array)
				{
					light.enabled = true;
					// Range(0, 100) returns 0 to 99, so values 95 to 99 turn a light off for a
					// tick, a 5 in 100 chance.
					if (Random.Range(0, 100) >= 95)
					{
						light.enabled = false;
					}
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
