/*
 * Sizes and lays out a tooltip-style popup from flags that are set before Start runs. Awake caches
 * rects and disables child GUIElements. Start then shows only the lines the flags select, adds
 * each shown line's preferred height to the background, optionally shifts the window, and
 * re-enables those GUIElements. SetDescRect sets the base size when a description is shown.
 * SimpleBGFit is the name-only sizing, and LifeStatListening uses it to refit whenever a stat
 * changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopUpUIWindow : MonoBehaviour
{
	private RectTransform thisRect;
	private RectTransform nameTextRect;
	private RectTransform descTextRect;
	private RectTransform durabilityTextRect;
	private RectTransform damageTextRect;
	private RectTransform equipTextRect;
	private RectTransform cookTextRect;
	private RectTransform builtTextRect;

	private RectTransform reqShelterUpgradeTextRect;
	private RectTransform upgradeReqsTextRect;

	private RectTransform usableTextRect;
	private RectTransform placeableTextRect;

	public Text nameText;

	public Text resWoodText;
	public Text resStoneText;
	public Text resLeatherText;
	public Text resIronText;

	public Text descText;
	public Text durabilityText;
	public Text damageText;
	public Text equipText;
	public Text cookText;
	public Text builtText;

	public Text reqShelterUpgradeText;
	public Text upgradeReqsText;

	public Text usableText;
	public Text placeableText;

	[SerializeField]
	private GameObject additionalInfoObject;
	[SerializeField]
	private GameObject resourcesObject;

	[SerializeField]
	private float offsetX;
	[SerializeField]
	private float minDescWidth;
	[SerializeField]
	private float bgBasicEndOffset;
	[SerializeField]
	private float bgAdditionalEndOffset;

	/// <summary>
	/// These flags are read once in Start, so changing them later does not change the layout.
	/// </summary>
	public bool additionalinfo = false;
	public bool resources = false;

	public bool ischargable = false;
	public bool isdurability = false;
	public bool isdamage = false;
	public bool isequip = false;
	public bool iscook = false;
	public bool isBuilt = false;
	public bool isReqShelterUpgrade = false;
	public bool isUpgradeReqs = false;
	public bool isUsable = false;
	public bool isPlaceable = false;

	/// <summary>
	/// When set, Start moves the window up by its height; growingXpos moves it left by its width,
	/// so it grows away from its anchor point.
	/// </summary>
	public bool growingYpos = false;
	public bool growingXpos = false;

	[SerializeField]
	private Font fontRegular;

	private GUIElement[] thisGUIElements;

	void Awake()
	{
		thisRect = GetComponent<RectTransform>();
		nameTextRect = nameText.GetComponent<RectTransform>();
		descTextRect = descText.GetComponent<RectTransform>();
		// Children stay disabled from here until Start has finished sizing the window, and are
		// re-enabled at the end of Start.
		thisGUIElements = GetComponentsInChildren<GUIElement>();

		foreach ( GUIElement each in thisGUIElements )
		{
			each.enabled = false;
		}
	}

	public void SetLabelFontRegular()
	{
		nameText.font = fontRegular;
	}

	void Start()
	{
		// The name rect takes the text's preferred width, and every later width calculation is
		// based on it.
		nameTextRect.sizeDelta = new Vector2( nameText.preferredWidth, nameTextRect.sizeDelta.y );

		additionalInfoObject.SetActive( additionalinfo );
		resourcesObject.SetActive( resources );

		reqShelterUpgradeText.gameObject.SetActive( additionalinfo && resources && isReqShelterUpgrade );
		upgradeReqsText.gameObject.SetActive( additionalinfo && resources && isUpgradeReqs );

		// Equip, durability, damage, usable, placeable and built lines are item-only and need the
		// resources block hidden; durability and damage also need the equip line.
		equipText.gameObject.SetActive( additionalinfo && !resources && isequip );
		durabilityText.gameObject.SetActive( additionalinfo && !resources && isequip && isdurability );
		damageText.gameObject.SetActive( additionalinfo && !resources && isequip && isdamage );
		usableText.gameObject.SetActive( additionalinfo && !resources && isUsable );
		cookText.gameObject.SetActive( !resources && isUsable && iscook );
		placeableText.gameObject.SetActive( additionalinfo && !resources && isPlaceable );
		builtText.gameObject.SetActive( additionalinfo && !resources && isBuilt );
		// This sets the upgrade line's state a second time, covering both the resource and item cases.
		upgradeReqsText.gameObject.SetActive( additionalinfo && isUpgradeReqs );

		if ( additionalinfo )
		{
			if ( resources )
			{
				// SetDescRect replaces the whole background size, so it has to run before the line
				// heights below are added on top of it.
				SetDescRect();

				if ( isReqShelterUpgrade )
				{
					reqShelterUpgradeTextRect = reqShelterUpgradeText.GetComponent<RectTransform>();
					reqShelterUpgradeTextRect.sizeDelta = new Vector2( reqShelterUpgradeTextRect.sizeDelta.x, reqShelterUpgradeText.preferredHeight );
					// For example, a 100-high background plus a 30-high requirement line becomes
					// 130.
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + reqShelterUpgradeTextRect.sizeDelta.y );
				}
				if ( isUpgradeReqs )
				{
					upgradeReqsTextRect = upgradeReqsText.GetComponent<RectTransform>();
					upgradeReqsTextRect.sizeDelta = new Vector2( upgradeReqsTextRect.sizeDelta.x, upgradeReqsText.preferredHeight );
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + upgradeReqsTextRect.sizeDelta.y );
				}
			}
			else
			{
				// Items hide the resources block, so the description moves into that slot.
				descTextRect.localPosition = resourcesObject.transform.localPosition;
				SetDescRect();

				if ( isequip )
				{
					equipTextRect = equipText.GetComponent<RectTransform>();
					equipTextRect.sizeDelta = new Vector2( equipTextRect.sizeDelta.x, equipText.preferredHeight );
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + equipTextRect.sizeDelta.y );
					if ( isdurability )
					{
						durabilityTextRect = durabilityText.GetComponent<RectTransform>();
						durabilityTextRect.sizeDelta = new Vector2( durabilityTextRect.sizeDelta.x, durabilityText.preferredHeight );
						// Each extra stat line pushes the equip text down by that line's height so
						// they don't overlap.
						equipTextRect.localPosition = new Vector2( equipTextRect.localPosition.x, equipTextRect.localPosition.y - durabilityTextRect.sizeDelta.y );
						thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + durabilityTextRect.sizeDelta.y );
					}
					if ( isdamage )
					{
						damageTextRect = damageText.GetComponent<RectTransform>();
						// With durability also shown, damage sits directly below the equip text,
						// one equip height down.
						if ( isdurability ) { damageTextRect.anchoredPosition = new Vector2( 0, -equipTextRect.sizeDelta.y ); }
						damageTextRect.sizeDelta = new Vector2( damageTextRect.sizeDelta.x, damageText.preferredHeight );
						equipTextRect.localPosition = new Vector2( equipTextRect.localPosition.x, equipTextRect.localPosition.y - damageTextRect.sizeDelta.y );
						thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + damageTextRect.sizeDelta.y );
					}
				}

				if ( isUsable )
				{
					usableTextRect = usableText.GetComponent<RectTransform>();
					usableTextRect.sizeDelta = new Vector2( usableTextRect.sizeDelta.x, usableText.preferredHeight );
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + usableTextRect.sizeDelta.y );

					if ( iscook )
					{
						cookTextRect = cookText.GetComponent<RectTransform>();
						cookTextRect.sizeDelta = new Vector2( cookTextRect.sizeDelta.x, cookText.preferredHeight );
						usableTextRect.localPosition = new Vector2( usableTextRect.localPosition.x, usableTextRect.localPosition.y - cookTextRect.sizeDelta.y );
						thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + cookTextRect.sizeDelta.y );
					}
					
					// A chargeable usable item reuses the durability text, sized and stacked under
					// the usable line the same way cook is.
					if ( ischargable )
					{						
						durabilityTextRect = durabilityText.GetComponent<RectTransform>();
						durabilityTextRect.sizeDelta = new Vector2( durabilityTextRect.sizeDelta.x, durabilityText.preferredHeight );
						usableTextRect.localPosition = new Vector2( usableTextRect.localPosition.x, usableTextRect.localPosition.y - durabilityTextRect.sizeDelta.y );
						thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + durabilityTextRect.sizeDelta.y );
					}
				}

				if ( isPlaceable )
				{
					placeableTextRect = placeableText.GetComponent<RectTransform>();
					placeableTextRect.sizeDelta = new Vector2( placeableTextRect.sizeDelta.x, placeableText.preferredHeight );
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + placeableTextRect.sizeDelta.y );
				}
				if ( isBuilt )
				{
					builtTextRect = builtText.GetComponent<RectTransform>();
					builtTextRect.sizeDelta = new Vector2( builtTextRect.sizeDelta.x, builtText.preferredHeight );
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + builtTextRect.sizeDelta.y );
				}
				if ( isUpgradeReqs )
				{
					upgradeReqsTextRect = upgradeReqsText.GetComponent<RectTransform>();
					upgradeReqsTextRect.sizeDelta = new Vector2( upgradeReqsTextRect.sizeDelta.x, upgradeReqsText.preferredHeight );
					thisRect.sizeDelta = new Vector2( thisRect.sizeDelta.x, thisRect.sizeDelta.y + upgradeReqsTextRect.sizeDelta.y );
				}
			}
		}
		else
		{
			// With no extra info, the background only wraps the name. Example: offsetX 10 and a
			// name 150 wide give a width of 170, and the height is the name's vertical distance
			// plus bgBasicEndOffset.
			thisRect.sizeDelta = new Vector2( offsetX + nameTextRect.sizeDelta.x + offsetX, Mathf.Abs(nameTextRect.localPosition.y) + bgBasicEndOffset );
		}

		if ( growingXpos )
		{
			thisRect.localPosition = new Vector3( thisRect.localPosition.x - thisRect.sizeDelta.x, thisRect.localPosition.y, thisRect.localPosition.z );
		}

		if ( growingYpos )
		{
			thisRect.localPosition = new Vector3( thisRect.localPosition.x , thisRect.localPosition.y + thisRect.sizeDelta.y, thisRect.localPosition.z );
		}

		foreach ( GUIElement each in thisGUIElements )
		{
			each.enabled = true;
		}
	}

	/// <summary>
	/// Uses the wider of the name and minDescWidth as the description width, then sizes the
	/// background from it. Example: offsetX 10, minDescWidth 200 and a name 150 wide give a
	/// description width of 200 and a background width of 220. The height is the absolute
	/// description y, for example 40, plus its preferred height of 60 plus bgAdditionalEndOffset of
	/// 15, which makes 115.
	/// </summary>
	private void SetDescRect()
	{
		if ( nameTextRect.sizeDelta.x <= minDescWidth )
		{
			descTextRect.sizeDelta = new Vector2( minDescWidth, descTextRect.sizeDelta.y );
			// Preferred height is read after the width is set, so the wrapping reflects the new
			// width.
			descTextRect.sizeDelta = new Vector2( descTextRect.sizeDelta.x, descText.preferredHeight );
			thisRect.sizeDelta = new Vector2( offsetX + minDescWidth + offsetX, Mathf.Abs(descTextRect.localPosition.y) + descTextRect.sizeDelta.y + bgAdditionalEndOffset );
		}
		else
		{
			descTextRect.sizeDelta = new Vector2( nameTextRect.sizeDelta.x, descTextRect.sizeDelta.y );
			descTextRect.sizeDelta = new Vector2( descTextRect.sizeDelta.x, descText.preferredHeight );
			thisRect.sizeDelta = new Vector2( offsetX + nameTextRect.sizeDelta.x + offsetX, Mathf.Abs(descTextRect.localPosition.y) + descTextRect.sizeDelta.y + bgAdditionalEndOffset );
		}
	}

	/// <summary>
	/// Refits the name width to its current text and resets the background to the name-only size,
	/// which discards any height added for extra lines.
	/// </summary>
	public void SimpleBGFit()
	{
		nameTextRect.sizeDelta = new Vector2(nameText.preferredWidth, nameTextRect.sizeDelta.y);
		thisRect.sizeDelta = new Vector2( offsetX + nameTextRect.sizeDelta.x + offsetX, Mathf.Abs(nameTextRect.localPosition.y)  + bgBasicEndOffset );
	}

	public void LifeStatListening(StatType type)
	{
		// The listener is added to the name text's object and writes the stat into that same text,
		// so the name line becomes the stat readout.
		PopUpStatListener StatListener = nameText.gameObject.AddComponent<PopUpStatListener>();
		StatListener.Type = type;
		StatListener.ListeningText = nameText;
		StatListener.popupwindowcontroller = this;
	}
}
