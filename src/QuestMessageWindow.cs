/*
 * Sizes a quest message popup to its content. Start sets the base height to the label plus top and
 * bottom padding. SetText, SetQuestItem and SetSprite each enable their element, place it below
 * any text with spacing, and grow the background and window heights by its size. Text and item
 * additions then shrink the font until the window fits maxWindowHeight, while the sprite is scaled
 * into the remaining width and height. CloseWindow destroys the window when given its own ID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class QuestMessageWindow : MonoBehaviour {

	[SerializeField] private Text mainText;
	[SerializeField] private Text nameText;
	[SerializeField] private Image mainImage;
	[SerializeField] private Image questItemImage;
	[SerializeField] private GameObject questItemDisplay;
	[SerializeField] private RectTransform labelRect;
	[SerializeField] private RectTransform bgRect;
	[SerializeField] private RectTransform questItemDisplayRect;

	RectTransform thisRect;
	RectTransform mainTextRect;
	RectTransform mainImageRect;

	[SerializeField] private float maxWindowWidth;
	[SerializeField] private float maxWindowHeight;
	[SerializeField] private float paddingLeft;
	[SerializeField] private float paddingRight;
	[SerializeField] private float paddingTop;
	[SerializeField] private float paddingBottom;
	[SerializeField] private float spacing;

	bool isInit;

	bool isText;
	bool isSprite;
	bool isQuestItem;
	[SerializeField] private string myID = "questmessage";

	void Start() {
		// Guarded because each setter calls Start directly when used before Unity runs it, and the
		// height setup must happen only once.
		if (!isInit) {
			mainTextRect = mainText.GetComponent<RectTransform>();
			mainImageRect = mainImage.GetComponent<RectTransform>();
			thisRect = GetComponent<RectTransform>();
			bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, paddingTop + paddingBottom);
			thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, labelRect.sizeDelta.y + bgRect.sizeDelta.y);
			isInit = true;
		}
	}

	// Lower the font size of the main text until the window fits the maximum height
	void FontLowerizer() {
		// Each pass lowers the font by one, remeasures preferredHeight and takes the lost height
		// off background and window, moving the quest item up by the same amount. It stops at font
		// size 1 or when no text is set, so the window can stay taller than the maximum.
		while (thisRect.sizeDelta.y > maxWindowHeight) {
			if (!isText || mainText.fontSize <= 1) break;
			mainText.fontSize--;
			var newDif = mainTextRect.sizeDelta.y; // Get old text size
			mainTextRect.sizeDelta = new Vector2(mainTextRect.sizeDelta.x, mainText.preferredHeight);
			var dif = newDif - mainTextRect.sizeDelta.y; // Height the text lost
			bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, bgRect.sizeDelta.y - dif);
			thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, thisRect.sizeDelta.y - dif);
			thisRect.anchoredPosition = Vector2.zero;
			if (isQuestItem) {
				questItemDisplayRect.anchoredPosition = new Vector2(questItemDisplayRect.anchoredPosition.x, questItemDisplayRect.anchoredPosition.y + dif);
			}
		}
	}

	public void SetText (string _text) {
		if (!isInit) {
			Start();
		}

		isText = true;
		mainText.gameObject.SetActive(true);

		mainText.text = _text;
		// The text rect takes the text's preferred height before both containers grow by it.
		mainTextRect.sizeDelta = new Vector2(mainTextRect.sizeDelta.x, mainText.preferredHeight);

		bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, bgRect.sizeDelta.y + mainTextRect.sizeDelta.y);
		thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, thisRect.sizeDelta.y + mainTextRect.sizeDelta.y);
		thisRect.anchoredPosition = Vector2.zero;

		FontLowerizer();

	}

	public void SetQuestItem (Sprite _sprite) {

		if (!isInit) {
			Start();
		}

		isQuestItem = true;
		questItemDisplay.SetActive(true);

		questItemImage.sprite = _sprite;

		if (isText) {
			// Under text, the item moves down by the text height plus spacing, and the containers
			// grow by the spacing too.
			questItemDisplayRect.anchoredPosition = new Vector2(questItemDisplayRect.anchoredPosition.x, questItemDisplayRect.anchoredPosition.y - mainTextRect.sizeDelta.y - spacing);
			bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, bgRect.sizeDelta.y + spacing);
			thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, thisRect.sizeDelta.y + spacing);

		}

		bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, bgRect.sizeDelta.y + questItemDisplayRect.sizeDelta.y);
		thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, thisRect.sizeDelta.y + questItemDisplayRect.sizeDelta.y);
		thisRect.anchoredPosition = Vector2.zero;

		FontLowerizer();

	}

	public void SetSprite (Sprite _sprite) {

		if (!isInit) {
			Start();
		}

		isSprite = true;

		mainImage.gameObject.SetActive(true);

		mainImage.sprite = _sprite;

		float availableHeight = 0;

		if (isText) {

			mainImageRect.anchoredPosition = new Vector2(mainImageRect.anchoredPosition.x, mainImageRect.anchoredPosition.y - mainTextRect.sizeDelta.y - spacing);
			bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, bgRect.sizeDelta.y + spacing);
			thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, thisRect.sizeDelta.y + spacing);
			if (thisRect.sizeDelta.y > maxWindowHeight) { // Don't show the picture at all - too much text

				// A zero size makes the image add no height below.
				mainImageRect.sizeDelta = Vector2.zero;

			} else {

				// Room left for the image: maximum height minus label, paddings, text and spacing.
				availableHeight = maxWindowHeight - labelRect.sizeDelta.y - paddingTop - mainTextRect.sizeDelta.y - spacing - paddingBottom;

			}
		} else {
			availableHeight = maxWindowHeight - labelRect.sizeDelta.y - paddingTop - paddingBottom;
		}

		var availableWidth = maxWindowWidth - paddingLeft - paddingRight;

		if (mainImage.preferredWidth > availableWidth) {
			// scaler is the share of width over the limit, so scaler1 equals availableWidth /
			// preferredWidth: preferred 400 by 300 with 320 available gives scaler 0.2, scaler1
			// 0.8 and height 240, capped at availableHeight.
			var scaler = 1 / mainImage.preferredWidth * (mainImage.preferredWidth - availableWidth);
			var scaler1 = 1-scaler;
			// Both branches set the width to the background width minus side paddings.
			mainImageRect.sizeDelta = new Vector2(bgRect.sizeDelta.x - paddingLeft - paddingRight, mainImage.preferredHeight * scaler1 <= availableHeight ? mainImage.preferredHeight * scaler1 : availableHeight);
		}else{
			mainImageRect.sizeDelta = new Vector2(bgRect.sizeDelta.x - paddingLeft - paddingRight, mainImage.preferredHeight <= availableHeight ? mainImage.preferredHeight : availableHeight);
		}

		bgRect.sizeDelta = new Vector2(bgRect.sizeDelta.x, bgRect.sizeDelta.y + mainImageRect.sizeDelta.y);
		thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, thisRect.sizeDelta.y + mainImageRect.sizeDelta.y);
		thisRect.anchoredPosition = Vector2.zero;

	}

	public void SetName (string _name) {
		// An empty name falls back to the generic window title key; either way the translated text
		// is uppercased.
		if (_name != "") {
			nameText.text = _name.T().ToUpper();
		} else {
			nameText.text = "Interface:QuestMessageWindow".T().ToUpper();
		}
	}

	public void CloseWindowButton () {
		BackgroundSound.instance.PlaySound("MouseClick");

	}

	public void CloseWindow (string _id) {
		// Requests carrying any other ID leave this window open.
		if (_id == myID) {
			Destroy(gameObject);
		}
	}
}
