/*
 * Runs a networked turret whose behaviour is chosen by CurrentControl when Activate is called.
 * Automatic mode gathers "Enemy"-tagged colliders within 15 units, turns toward each one and fires
 * a six-shot burst, optionally followed by a missile. Manual mode rotates the sender player with
 * the camera and fires when a TurretAttackCmd arrives. AI mode runs two coroutines: one picks the
 * nearest live target and the other turns toward it and fires. The modes share m_Targets,
 * activeTarget, the allowShot gate and m_ShotFlag, which alternates shots between the left and
 * right barrels. AuthShot and RocketLaunch launch projectiles only with authority, while barrel
 * lights and particles play on every side.
 */
using NetObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SideQuest1
{
	[RequireComponent(typeof(ProjectileManager))]
	public class Turret : NetBehaviour<TurretData>
	{
		public enum Control
		{
			Automatic,
			Manual,
			AI,
			/// <summary>
			/// Off is the value the Turning and AI loops watch in order to stop, and Activate
			/// starts nothing for it.
			/// </summary>
			Off
		}

		public enum WeaponType
		{
			Machinegun,
			/// <summary>
			/// The missile variant adds a rocket after each six-shot burst in Attacking.
			/// TurretWeaponChangerTerminal switches between the two values.
			/// </summary>
			MachinegunWithMissile
		}

		[SerializeField]
		private Transform m_LeftBulletPoint;

		[SerializeField]
		private Transform m_RightBulletPoint;

		[SerializeField]
		private ParticleSystem m_LeftParts;

		[SerializeField]
		private ParticleSystem m_RightParts;

		[SerializeField]
		private Light m_LeftLight;

		[SerializeField]
		private Light m_RightLight;

		[SerializeField]
		private Turret.WeaponType m_Weapon;

		[SerializeField]
		private Transform m_MissileSpawn;

		/// <summary>
		/// Multiplies the Lerp factor in LookToTarget. At 5, the turret lands on the target heading
		/// once 0.2 s of time has accumulated.
		/// </summary>
		[SerializeField]
		private float m_RotationSpeed = 5f;

		[Space]
		[SerializeField]
		private LocalProjectile m_LocalBulletPrefab;

		[SerializeField]
		private LocalProjectile m_LocalMissilePrefab;

		[Header("Guns properties")]
		[SerializeField]
		private float m_BulletSpeed = 7f;

		[SerializeField]
		private float m_MissileSpeed = 4f;

		/// <summary>
		/// Filters the single 15-unit raycast in TargetView.
		/// </summary>
		[Header("Raycast properties")]
		[SerializeField]
		private LayerMask m_LayerMask;

		[SerializeField]
		private Transform m_StartRayPoint;

		[SerializeField]
		private Transform m_EndRayPoint;

		private Sound m_Sound;

		/// <summary>
		/// Target list shared by the automatic and AI routines. Start creates it empty,
		/// SearchTargets replaces it, and RefreshTargets only appends to it.
		/// </summary>
		private List<GameObject> m_Targets;

		/// <summary>
		/// Flipped once per shot: true fires from the left barrel, light and particles, false from
		/// the right ones.
		/// </summary>
		private bool m_ShotFlag;

		/// <summary>
		/// Player resolved from TurretSetSenderCmd. Turning rotates this player, and
		/// AIDestroyTargets fires only while it is set.
		/// </summary>
		private Player m_Sender;

		private IObjectModel m_model;

		private ProjectileManager m_ProjectileManager;

		public Turret.Control CurrentControl
		{
			get;
			set;
		}

		private IObjectModel Model
		{
			get
			{
				// Looks the model up among parents on first use and caches it.
				return this.m_model ?? (this.m_model = base.GetComponentInParent<IObjectModel>());
			}
		}

		private ProjectileManager ProjectileManager
		{
			get
			{
				// RequireComponent keeps a ProjectileManager on this object. The first lookup is
				// stored and reused on later calls.
				ProjectileManager result = this.m_ProjectileManager ?? base.GetComponent<ProjectileManager>();
				this.m_ProjectileManager = result;
				return result;
			}
		}

		public Turret.WeaponType Weapon
		{
			get
			{
				return this.m_Weapon;
			}
			set
			{
				this.m_Weapon = value;
			}
		}

		private void Start()
		{
			this.m_Sound = base.gameObject.GetComponent<Sound>();
			this.m_Targets = new List<GameObject>();
		}

		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			// Attack commands go to AttackEvent. The sender command carries only a UID, which is
			// turned into a Player through the object creator when the command arrives.
			base.Identity.RegisterCommandHandler<TurretAttackCmd>(new Action<TurretAttackCmd>(this.AttackEvent));
			base.Identity.RegisterCommandHandler<TurretSetSenderCmd>(delegate(TurretSetSenderCmd cmd)
			{
				this.m_Sender = Locator.ObjectCreator.Get<Player>(cmd.SenderUID);
			});
		}

		public void CmdSetSender(Player player)
		{
			base.SendCommand<TurretSetSenderCmd>(new TurretSetSenderCmd
			{
				SenderUID = player.UID
			});
		}

		public void AddTarget(GameObject target)
		{
			this.m_Targets.Add(target);
		}

		public void RemoveTarget(GameObject target)
		{
			this.m_Targets.Remove(target);
		}

		public void AuthShowTurret()
		{
			// Only the authority fires the animator trigger. NetAnimatorBehaviour is fetched from
			// this object on each call.
			if (base.HasAuthority)
			{
				base.GetComponent<NetAnimatorBehaviour>().SetTrigger("Activating");
			}
		}

		public void AuthHideTurret()
		{
			if (base.HasAuthority)
			{
				base.GetComponent<NetAnimatorBehaviour>().SetTrigger("Deactivating");
			}
		}

		public void Activate()
		{
			if (base.HasAuthority)
			{
				this.m_Sound.CmdPlay("TurretOn", 20f, true, false);
			}
			// The control mode decides which coroutines start; Off matches no case and starts
			// nothing.
			switch (this.CurrentControl)
			{
			case Turret.Control.Automatic:
				this.SearchTargets();
				base.StartCoroutine(this.Running());
				break;
			case Turret.Control.Manual:
				this.m_Sound.CmdPlay("TurretSeat", 10f, true, false);
				base.StartCoroutine(this.Turning());
				break;
			case Turret.Control.AI:
				this.m_Sound.CmdPlay("access", 25f, true, false);
				base.StartCoroutine(this.AISearchTargets());
				base.StartCoroutine(this.AIDestroyTargets());
				break;
			}
		}

		public void Deactivate()
		{
			if (base.HasAuthority)
			{
				this.m_Sound.CmdPlay("TurretOff", 20f, true, false);
			}
			this.m_LeftLight.enabled = false;
			this.m_RightLight.enabled = false;
			this.m_LeftParts.Stop();
			this.m_RightParts.Stop();
			// Lights and particles are switched off in every mode first. Manual then closes the
			// shot gate, clears the sender and sets Off, which ends Turning. Automatic drops the
			// target list, and AI changes nothing here.
			switch (this.CurrentControl)
			{
			case Turret.Control.Automatic:
				this.m_Targets = null;
				break;
			case Turret.Control.Manual:
				this.allowShot = false;
				this.CurrentControl = Turret.Control.Off;
				this.m_Sender = null;
				break;
			case Turret.Control.AI:
				break;
			}
		}

		private void SearchTargets()
		{
			// Rebuilds the list from scratch with the object of each collider tagged "Enemy"
			// within 15 units. An object with several such colliders is added once per collider.
			Collider[] array = Physics.OverlapSphere(base.transform.position, 15f);
			this.m_Targets = new List<GameObject>();
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].tag == "Enemy")
				{
					this.m_Targets.Add(array[i].gameObject);
				}
			}
		}

		private void RefreshTargets()
		{
			if (!base.HasAuthority)
			{
				return;
			}
			// Unlike SearchTargets, this keeps existing entries, skips objects already listed and
			// runs only with authority.
			Collider[] array = Physics.OverlapSphere(base.transform.position, 15f);
			for (int i = 0; i < array.Length; i++)
			{
				if (!(array[i].tag != "Enemy") && !this.m_Targets.Contains(array[i].gameObject))
				{
					this.m_Targets.Add(array[i].gameObject);
				}
			}
		}

		/// <summary>
		/// Waits 1 s, then branches. With no targets it polls three times, one second apart (a beep
		/// and a refresh each time), and then attacks. With targets it attacks first and polls
		/// afterwards. Both paths end by hiding the turret.
		/// </summary>
		private IEnumerator Running()
		{
			yield return new WaitForSeconds(1f);
			int i;
			if (this.m_Targets.Count == 0)
			{
				for (int j = 0; j < 3; j++)
				{
					this.m_Sound.CmdPlay("minibeep", 25f, true, false);
					this.RefreshTargets();
					yield return new WaitForSeconds(1f);
				}
				i = 0;
				// The loop re-reads Count on each pass, so targets appended by RefreshTargets
				// during a burst are attacked in the same run.
				while (i != this.m_Targets.Count)
				{
					yield return base.StartCoroutine(this.LookToTarget(this.m_Targets[i]));
					yield return base.StartCoroutine(this.Attacking(this.m_Targets[i]));
					i++;
				}
				this.AuthHideTurret();
			}
			else
			{
				i = 0;
				while (i != this.m_Targets.Count)
				{
					yield return base.StartCoroutine(this.LookToTarget(this.m_Targets[i]));
					yield return base.StartCoroutine(this.Attacking(this.m_Targets[i]));
					i++;
				}
				yield return new WaitForSeconds(1f);
				for (int j = 0; j < 3; j++)
				{
					this.m_Sound.CmdPlay("minibeep", 25f, true, false);
					this.RefreshTargets();
					yield return new WaitForSeconds(1f);
				}
				this.AuthHideTurret();
			}
			yield break;
		}

		private IEnumerator LookToTarget(GameObject p_Target)
		{
			if (p_Target == null)
			{
				yield break;
			}
			// The heading is fixed once here, so the turret turns toward where the target stood
			// when this call started.
			Quaternion l_LookTarget = Quaternion.LookRotation((p_Target.transform.position - base.transform.position) / Vector3.Distance(base.transform.position, p_Target.transform.position));
			float l_Time = 0f;
			// Stops early if the target is destroyed or is 15 or more units away.
			while (!(p_Target == null) && Vector3.Distance(p_Target.transform.position, base.transform.position) < 15f)
			{
				l_Time += Time.deltaTime;
				if (l_Time > 1f)
				{
					l_Time = 1f;
				}
				// Quaternion.Lerp clamps t (l_Time times m_RotationSpeed) at 1. Lerping from the
				// current rotation therefore reaches the heading once l_Time hits 0.2 at speed 5.
				// The next line keeps only yaw, so the turret never tilts.
				base.transform.rotation = Quaternion.Lerp(base.transform.rotation, l_LookTarget, l_Time * this.m_RotationSpeed);
				base.transform.rotation = Quaternion.Euler(new Vector3(0f, base.transform.rotation.eulerAngles.y, 0f));
				// The loop ends after one second of accumulated time, even if the heading was
				// reached earlier.
				if (l_Time >= 1f)
				{
					yield break;
				}
				yield return new WaitForFixedUpdate();
			}
			yield break;
		}

		private IEnumerator Attacking(GameObject p_Target)
		{
			// Fires six shots 1/6 s apart with no pause after the sixth, so a burst lasts 5/6 s.
			// The missile variant then waits 0.3 s, launches, and waits another 1/6 s before
			// targets are refreshed.
			int l_Count = 0;
			while (true)
			{
				this.AuthShot();
				l_Count++;
				if (l_Count == 6)
				{
					break;
				}
				yield return new WaitForSeconds(0.16666667f);
			}
			if (this.Weapon == Turret.WeaponType.MachinegunWithMissile)
			{
				yield return new WaitForSeconds(0.3f);
				this.RocketLaunch();
				yield return new WaitForSeconds(0.16666667f);
			}
			this.RefreshTargets();
			yield break;
		}

		private IEnumerator Blink(Light p_Light)
		{
			p_Light.enabled = true;
			yield return new WaitForSeconds(0.1f);
			p_Light.enabled = false;
			yield break;
		}

		/// <summary>
		/// Casts from m_StartRayPoint toward m_EndRayPoint for up to 15 units. It returns true only
		/// when the first collider hit belongs to p_Target; a miss leaves the collider null and
		/// gives false.
		/// </summary>
		private bool TargetView(GameObject p_Target)
		{
			Ray ray = new Ray(this.m_StartRayPoint.transform.position, (this.m_EndRayPoint.position - this.m_StartRayPoint.position) / Vector3.Distance(this.m_EndRayPoint.position, this.m_StartRayPoint.position));
			RaycastHit raycastHit = default(RaycastHit);
			Physics.Raycast(ray, out raycastHit, 15f, this.m_LayerMask);
			return !(raycastHit.collider == null) && !(raycastHit.collider.gameObject != p_Target);
		}

		/// <summary>
		/// Shot gate shared by Manual and AI. Each shot clears it, and Turning or AIDestroyTargets
		/// reopens it once attackRatio seconds have accumulated, so 0.5 allows about two shots per
		/// second.
		/// </summary>
		private bool allowShot;

		/// <summary>
		/// StayStill pins the turret to this position every frame until the field becomes
		/// Vector3.zero.
		/// </summary>
		public Vector3 stayPosition;

		private RaycastHit hit;

		/// <summary>
		/// Maximum degrees RotateTowards turns per frame in Turning and AIDestroyTargets.
		/// </summary>
		public float rotateDelta = 2f;

		public float attackRatio = 0.5f;

		private GameObject activeTarget;

		/// <summary>
		/// Each frame it reopens the shot gate when due, adds the camera rotation to the sender's
		/// RotateAngle, and turns the sender toward that yaw by at most rotateDelta degrees. If
		/// this object's model is dead, it sets Off and stops.
		/// </summary>
		private IEnumerator Turning()
		{
			float attackDelay = 0f;
			IObjectModel model = base.GetComponent<IObjectModel>();
			while (this.CurrentControl != Turret.Control.Off)
			{
				if (model.Dead)
				{
					this.CurrentControl = Turret.Control.Off;
					break;
				}
				if (!this.allowShot)
				{
					attackDelay += Time.deltaTime;
					if (attackDelay >= this.attackRatio)
					{
						attackDelay = 0f;
						this.allowShot = true;
					}
				}
				this.m_Sender.Control.RotateAngle += BrandNewUI.CameraMovement.instance.Rotation;
				this.m_Sender.transform.rotation = Quaternion.RotateTowards(this.m_Sender.transform.rotation, Quaternion.Euler(Vector3.up * this.m_Sender.Control.RotateAngle), this.rotateDelta);
				yield return null;
			}
			yield break;
		}

		public IEnumerator StayStill()
		{
			this.stayPosition = base.transform.position;
			while (this.stayPosition != Vector3.zero)
			{
				base.transform.position = this.stayPosition;
				yield return null;
			}
			yield break;
		}

		/// <summary>
		/// Commands that arrive while the gate is closed are dropped. An accepted command swaps
		/// barrels and fires at the command's aim point.
		/// </summary>
		private void AttackEvent(TurretAttackCmd cmd)
		{
			if (this.allowShot)
			{
				this.allowShot = false;
				this.m_ShotFlag = !this.m_ShotFlag;
				this.ManualShot(cmd.AimPoint, this.m_ShotFlag, true);
			}
		}

		/// <summary>
		/// With l_Sync true, a "TurretBullet" item is thrown from the chosen barrel. The flash and
		/// particles play in either case.
		/// </summary>
		public void ManualShot(Vector3 hitPoint, bool l_ShotFlag, bool l_Sync = true)
		{
			this.m_Sound.CmdPlay("TurretShot", 20f, true, false);
			Vector3 leftDirection;
			Vector3 toHitPoint;
			if (l_ShotFlag)
			{
				if (l_Sync)
				{
					float forwardX = base.transform.forward.x;
					toHitPoint = hitPoint - this.m_LeftBulletPoint.position;
					// Heading comes from the turret's forward x and z, and pitch from the y of the
					// unit vector to hitPoint. For example, forward (0,0,1) with a direction y of
					// 0.2 gives (0,0.2,1) times m_BulletSpeed.
					leftDirection = new Vector3(forwardX, toHitPoint.normalized.y, base.transform.forward.z);
					ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item("TurretBullet", 1), this.m_LeftBulletPoint.position, Quaternion.identity, this.UID, true, leftDirection * this.m_BulletSpeed);
				}
				base.StartCoroutine(this.Blink(this.m_LeftLight));
				this.m_LeftParts.Play();
			}
			else
			{
				if (l_Sync)
				{
					float forwardX = base.transform.forward.x;
					toHitPoint = hitPoint - this.m_RightBulletPoint.position;
					Vector3 rightDirection = new Vector3(forwardX, toHitPoint.normalized.y, base.transform.forward.z);
					ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item("TurretBullet", 1), this.m_RightBulletPoint.position, Quaternion.identity, this.UID, true, rightDirection * this.m_BulletSpeed);
				}
				base.StartCoroutine(this.Blink(this.m_RightLight));
				this.m_RightParts.Play();
			}
		}

		/// <summary>
		/// Starts the AI coroutines without the sound or mode switch that Activate uses.
		/// </summary>
		public void ActivateAI()
		{
			base.StartCoroutine(this.AISearchTargets());
			base.StartCoroutine(this.AIDestroyTargets());
		}

		/// <summary>
		/// Every 0.5 s it stores in activeTarget the nearest target whose model is not dead,
		/// starting from the first entry whatever its state. With no targets it clears activeTarget
		/// and checks again next frame. A dead own model sets Off, which also ends
		/// AIDestroyTargets.
		/// </summary>
		private IEnumerator AISearchTargets()
		{
			IObjectModel model = base.GetComponent<IObjectModel>();
			while (this.CurrentControl != Turret.Control.Off)
			{
				if (model.Dead)
				{
					this.CurrentControl = Turret.Control.Off;
					break;
				}
				if (this.m_Targets.Count == 0)
				{
					this.activeTarget = null;
					yield return null;
				}
				else
				{
					GameObject nearest = this.m_Targets[0];
					this.activeTarget = nearest;
					float nearestDistance = Vector3.Distance(base.transform.position, this.m_Targets[0].transform.position);
					foreach (GameObject target in this.m_Targets)
					{
						if (!target.GetComponent<IObjectModel>().Dead)
						{
							float distance = Vector3.Distance(base.transform.position, target.transform.position);
							if (nearestDistance > distance)
							{
								nearestDistance = distance;
								nearest = target;
								this.activeTarget = target;
							}
						}
					}
					yield return new WaitForSeconds(0.5f);
				}
			}
			yield break;
		}

		private IEnumerator AIDestroyTargets()
		{
			float attackDelay = 0f;
			while (this.CurrentControl != Turret.Control.Off)
			{
				// Unity's bool conversion treats a destroyed object as false, so targets destroyed
				// elsewhere are caught here too.
				if (!this.activeTarget)
				{
					this.activeTarget = null;
					yield return null;
				}
				else
				{
					// Dead targets are removed from the shared list, so AISearchTargets no longer
					// considers them.
					if (this.activeTarget.GetComponent<IObjectModel>().Dead)
					{
						this.m_Targets.Remove(this.activeTarget);
						this.activeTarget = null;
						yield return null;
					}
					else
					{
						if (!this.allowShot)
						{
							attackDelay += Time.deltaTime;
							if (attackDelay >= this.attackRatio)
							{
								attackDelay = 0f;
								this.allowShot = true;
							}
						}
						// Yaw in degrees from the x and z offsets. Atan covers only ±90, so
						// targets with a smaller z get 180 added: offset x 1, z -1 gives -45 + 180
						// = 135.
						float num = Mathf.Atan((this.activeTarget.transform.position.x - base.transform.position.x) / (this.activeTarget.transform.position.z - base.transform.position.z)) * 57.29578f;
						if (this.activeTarget.transform.position.z < base.transform.position.z)
						{
							num += 180f;
						}
						base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.Euler(Vector3.up * num), this.rotateDelta);
						// Without a sender the turret still turns but never fires.
						if (!this.m_Sender)
						{
							yield return null;
						}
						else
						{
							// The dot product is scaled by 57.29578 before the test, so it passes
							// when the dot exceeds about 0.873, roughly 29 degrees off forward.
							// The shot aims 0.5 units above the target's position.
							if (Vector3.Dot((this.activeTarget.transform.position - base.transform.position).normalized, base.transform.forward) * 57.29578f > 50f && this.allowShot)
							{
								this.m_ShotFlag = !this.m_ShotFlag;
								this.allowShot = false;
								this.ManualShot(this.activeTarget.transform.position + Vector3.up * 0.5f, this.m_ShotFlag, true);
							}
							yield return null;
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// With authority it swaps barrels and launches a bullet from that barrel's offset along
		/// the turret's forward. Other sides skip this and play the light and particles for the
		/// current m_ShotFlag.
		/// </summary>
		private void AuthShot()
		{
			if (base.HasAuthority)
			{
				this.m_ShotFlag = !this.m_ShotFlag;
				this.m_Sound.CmdPlay("TurretShot", 20f, true, false);
				Vector3 b = (this.m_ShotFlag ? this.m_LeftBulletPoint.position : this.m_RightBulletPoint.position) - base.transform.position;
				this.ProjectileManager.AuthLaunchProjectile("TurretBullet", base.transform.position + b, base.transform.forward * this.m_BulletSpeed, Quaternion.identity);
			}
			ParticleSystem particleSystem = this.m_ShotFlag ? this.m_LeftParts : this.m_RightParts;
			Light p_Light = this.m_ShotFlag ? this.m_LeftLight : this.m_RightLight;
			base.StartCoroutine(this.Blink(p_Light));
			particleSystem.Play();
		}

		private void RocketLaunch()
		{
			if (!base.HasAuthority)
			{
				return;
			}
			// Velocity follows the turret's forward, while the missile's rotation follows
			// m_MissileSpawn's forward.
			this.ProjectileManager.AuthLaunchProjectile("Missile", this.m_MissileSpawn.position, base.transform.forward * this.m_MissileSpeed, Quaternion.LookRotation(this.m_MissileSpawn.forward));
			this.m_Sound.CmdPlay("TurretRocketLaunch", 20f, true, false);
		}
	}
}
