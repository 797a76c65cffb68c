/*
 * Shows up to three warning icons (health, satiety, warmth) while the matching player stat is
 * below a shared critical fraction, and keeps the visible icons centred in a row. Start finds the
 * Player and subscribes IconShow to its three stat change events. Each change toggles one icon,
 * and PositionSet re-lays out the row only when an icon's visibility actually flipped. While any
 * icon is shown, Update turns the whole group to face the camera's rotation. OnDestroy removes the
 * same subscriptions.
 */
using UnityEngine;

public class CriticalStateScript : MonoBehaviour
{
	private void Start()
	{
		// Both arrays are sized from States, which must hold the health, satiety and warmth icons
		// in indexes 0, 1 and 2.
		this.StatesPos = new Transform[this.States.Length];
		this.StatesActive = new bool[this.States.Length];
		this.thisTransform = base.GetComponent<Transform>();
		// The Player is looked up among the children of this object's parent, so it must exist
		// there before subscribing, since EventSubscription uses it directly.
		this.player = base.transform.parent.GetComponentInChildren<Player>();
		this.EventSubscription(true);
		for (int i = 0; i < this.States.Length; i++)
		{
			this.StatesPos[i] = this.States[i].GetComponent<Transform>();
		}
	}

	/// <summary>
	/// Called by any of the three stat events; only the icon matching stat.type is touched, and its
	/// visibility before the change is saved to detect a flip.
	/// </summary>
	public void IconShow(Stat stat)
	{
		if (this.player != null)
		{
			this.valuesChanged = false;
			switch (stat.type)
			{
			case StatType.Health:
				this.savedValue = this.States[0].activeInHierarchy;
				// Health reads the player's healthPercent, already a fraction, instead of
				// stat.value.
				if (this.player.healthPercent < CriticalStateScript.critical)
				{
					this.States[0].SetActive(true);
				}
				else
				{
					this.States[0].SetActive(false);
				}
				if (this.States[0].activeInHierarchy != this.savedValue)
				{
					this.valuesChanged = true;
				}
				break;
			case StatType.Satiety:
				this.savedValue = this.States[1].activeInHierarchy;
				// Satiety and warmth values are on a 0–100 scale, so they are divided by 100: a
				// value of 20 gives 0.2, below 0.25, and shows the icon.
				if (stat.value / 100f < CriticalStateScript.critical)
				{
					this.States[1].SetActive(true);
				}
				else
				{
					this.States[1].SetActive(false);
				}
				if (this.States[1].activeInHierarchy != this.savedValue)
				{
					this.valuesChanged = true;
				}
				break;
			case StatType.Warm:
				this.savedValue = this.States[2].activeInHierarchy;
				if (stat.value / 100f < CriticalStateScript.critical)
				{
					this.States[2].SetActive(true);
				}
				else
				{
					this.States[2].SetActive(false);
				}
				if (this.States[2].activeInHierarchy != this.savedValue)
				{
					this.valuesChanged = true;
				}
				break;
			}
			// Layout is skipped when the icon kept its state, so repeated changes within the same
			// band do not reposition anything.
			if (this.valuesChanged)
			{
				this.PositionSet();
			}
		}
	}

	/// <summary>
	/// Places the visible icons on local x around 0, one offsetDistance apart; hidden icons keep
	/// whatever position they had.
	/// </summary>
	private void PositionSet()
	{
		this.statesActiveLength = 0;
		for (int i = 0; i < this.States.Length; i++)
		{
			if (this.States[i].activeInHierarchy)
			{
				this.statesActiveLength++;
				this.StatesActive[i] = true;
			}
			else
			{
				this.StatesActive[i] = false;
			}
		}
		if (this.statesActiveLength == 0)
		{
			this.statesActiveExist = false;
		}
		else
		{
			this.statesActiveExist = true;
		}
		// With no icons shown there is nothing to place, and statesActiveExist being false also
		// stops the camera-facing rotation in Update.
		if (this.statesActiveLength == 0)
		{
			return;
		}
		// All three shown: with offsetDistance 10 they sit at x = -10, 0 and 10.
		if (this.StatesActive[0] && this.StatesActive[1] && this.StatesActive[2])
		{
			this.vectordefault.x = 0f - this.offsetDistance;
			this.StatesPos[0].localPosition = this.vectordefault;
			this.vectordefault.x = 0f;
			this.StatesPos[1].localPosition = this.vectordefault;
			this.vectordefault.x = 0f + this.offsetDistance;
			this.StatesPos[2].localPosition = this.vectordefault;
			return;
		}
		// Health plus one other icon are placed at -offsetDistance/2 and +offsetDistance/2, e.g.
		// -5 and 5.
		if (this.StatesActive[0])
		{
			this.vectordefault.x = 0f - this.offsetDistance / 2f;
			this.StatesPos[0].localPosition = this.vectordefault;
			if (this.StatesActive[1])
			{
				this.vectordefault.x = 0f + this.offsetDistance / 2f;
				this.StatesPos[1].localPosition = this.vectordefault;
				return;
			}
			if (this.StatesActive[2])
			{
				this.vectordefault.x = 0f + this.offsetDistance / 2f;
				this.StatesPos[2].localPosition = this.vectordefault;
				return;
			}
			// Only health is shown, so its earlier -offsetDistance/2 placement is replaced by the
			// centre.
			this.vectordefault.x = 0f;
			this.StatesPos[0].localPosition = this.vectordefault;
			return;
		}
		else if (!this.StatesActive[0])
		{
			// Without health, satiety and warmth split around the centre, or the single one left
			// sits at x = 0.
			if (this.StatesActive[1] && this.StatesActive[2])
			{
				this.vectordefault.x = 0f - this.offsetDistance / 2f;
				this.StatesPos[1].localPosition = this.vectordefault;
				this.vectordefault.x = 0f + this.offsetDistance / 2f;
				this.StatesPos[2].localPosition = this.vectordefault;
				return;
			}
			if (this.StatesActive[1])
			{
				this.vectordefault.x = 0f;
				this.StatesPos[1].localPosition = this.vectordefault;
				return;
			}
			this.vectordefault.x = 0f;
			this.StatesPos[2].localPosition = this.vectordefault;
		}
	}

	/// <summary>
	/// Copies the camera's rotation every frame so the icons face the view, only while at least one
	/// is shown and a camera is assigned.
	/// </summary>
	private void Update()
	{
		if (this.statesActiveExist && this.CameraTransform != null)
		{
			this.thisTransform.rotation = this.CameraTransform.rotation;
		}
	}

	/// <summary>
	/// True adds IconShow to all three stat events and false removes it, keeping subscribe and
	/// unsubscribe in step.
	/// </summary>
	private void EventSubscription(bool operation)
	{
		if (operation)
		{
			this.player.warm.OnChange += this.IconShow;
			this.player.satiety.OnChange += this.IconShow;
			this.player.Health.OnChange += this.IconShow;
			return;
		}
		this.player.warm.OnChange -= this.IconShow;
		this.player.satiety.OnChange -= this.IconShow;
		this.player.Health.OnChange -= this.IconShow;
	}

	private void OnDestroy()
	{
		this.EventSubscription(false);
	}

	public Transform CameraTransform;

	private Transform thisTransform;

	public GameObject[] States;

	private Transform[] StatesPos;

	private bool[] StatesActive;

	private int statesActiveLength;

	private bool statesActiveExist;

	private bool savedValue;

	private bool valuesChanged;

	private Vector3 vectordefault = Vector3.zero;

	/// <summary>
	/// Shared by every instance; a stat below this fraction counts as critical.
	/// </summary>
	public static float critical = 0.25f;

	/// <summary>
	/// Spacing between neighbouring icons in local units; pairs use half of it on each side of the
	/// centre.
	/// </summary>
	public float offsetDistance;

	private Player player;
}
