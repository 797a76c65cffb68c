/*
 * Toolbar icon for the journal. It greys out and disables its button when inactive and spawns the
 * journal window prefab on request. It also counts unseen task notifications on a badge and plays
 * a click or refusal sound when a press is released over it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class JournalIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {

	public string myWindowID;
	public GameObject journalWindow;

	public Image myIcon;
	public Text myKey;

	public Button myButton;
	bool active;
	bool pointerIn;
	bool pressed;

	private Color pressedColor = new Color(0.9f,0.9f,0.9f);

	public GameObject notifIcon;
	public GameObject letterObject;
	public Text notifText;
	List<string> notifiedTasks = new List<string>();
	int curNotifCount = 0;

	void Start () {
		SetActive(true);
	}

	/// <summary>
	/// Active shows the icon white and lets the button be clicked; inactive tints it mid grey and
	/// blocks the button. Start always makes it active.
	/// </summary>
	public void SetActive (bool _isActive) {
		if (_isActive) {
			active = true;
			myIcon.color = Color.white;
			myButton.interactable = true;
		} else {
			active = false;
			myIcon.color = new Color(0.5f,0.5f,0.5f,1f);
			myButton.interactable = false;
		}
	}

	public void InstantiateJournal () {
		if (active) {
			// Spawned at the origin with unit scale, and only while active.
			var tempWindow = Instantiate(journalWindow, Vector3.zero, Quaternion.identity) as GameObject;
			tempWindow.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Marks a task as seen without touching the badge, so a later NotificationPlusTask for it is
	/// ignored.
	/// </summary>
	public void AddTaskToAlreadyNotified (string _taskID) {
		foreach (var task in notifiedTasks) {
            if (task == _taskID) {
                return;
            }
        }
        notifiedTasks.Add(_taskID);
	}

	public void NotificationPlusTask (string _taskID) {
		// Counts only while no journal is open; each task id counts once, so a repeated id leaves
		// the badge number unchanged.
		if (QuestPanelUI.Instance.MyJournal == null) {
			foreach (var i in notifiedTasks) {
				if (i == _taskID) {
					return;
				}
			}
			notifiedTasks.Add(_taskID);
			curNotifCount++;
			notifIcon.SetActive(true);
			letterObject.SetActive(false);
			notifText.text = curNotifCount.ToString();
		}
	}

	/// <summary>
	/// Resets the count and swaps the badge back to the letter, but keeps notifiedTasks, so tasks
	/// already counted don't notify again.
	/// </summary>
	public void ClearNotification () {
		curNotifCount = 0;
		notifIcon.SetActive(false);
		letterObject.SetActive(true);
		notifText.text = curNotifCount.ToString();
	}

	public void OnPointerEnter (PointerEventData eventData) {
		pointerIn = true;
	}

	public void OnPointerExit (PointerEventData eventData) {
		pointerIn = false;
	}

	public void OnPointerDown (PointerEventData eventData) {
		pressed = true;
		if (active) {
			myIcon.color = pressedColor;
		}
	}

	public void OnPointerUp (PointerEventData eventData) {
		// Sound needs the press to start on this icon and the pointer to still be over it on
		// release: a click when active, NoResources when inactive.
		if (pressed) {
			pressed = false;
			if (active) {
				myIcon.color = Color.white;
				if (pointerIn) {
					BackgroundSound.instance.PlaySound("MouseClick");
				}
			} else {
				if (pointerIn) {
					BackgroundSound.instance.PlaySound("NoResources");
				}
			}
		}
	}
}
