/*
 * Tutorial popup that writes a list of lines one after another through DialogEffectOnText. When a
 * line is fully written, DialogEnded advances dialogIndex and shows the continue arrow. The next
 * click then writes the following line or, after the last one, closes the popup. Clicks made while
 * a line is still being written only hide the arrow.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuPopup_TutorialDialog : MenuPopup, IPointerClickHandler
{
	public DialogEffectOnText dialogEffect;
	public List<string> dialogsList;
	public Image ContinueArrow;
	int dialogIndex;

	bool waitForClick;
	bool lastClick;

	void Awake()
	{
		// Subscribed here and removed in OnDestroy, so the handler is attached only while the
		// popup exists.
		dialogEffect.FullTextDiplayedEvent += DialogEnded;
	}

	void Start()
	{
		dialogIndex = 0;

		if (dialogsList.Count > 0)
		{
			dialogEffect.SetDialogToDisplay(dialogsList[0]);
		}
	}

	void DialogEnded()
	{
		dialogIndex++;

		if(dialogIndex < dialogsList.Count)
		{
			waitForClick = true;
		}
		else
		{
			lastClick = true;
		}
		ContinueArrow.gameObject.SetActive(true);
	}

	void OnDestroy()
	{
		dialogEffect.FullTextDiplayedEvent -= DialogEnded;
	}

	public void StartWriting()
	{
		if (dialogsList.Count > 0)
		{
			dialogEffect.SetDialogToDisplay(dialogsList[0]);
			dialogEffect.Writing = true;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (waitForClick)
		{
			waitForClick = false;
			dialogEffect.SetDialogToDisplay(dialogsList[dialogIndex]);
		}
		if (lastClick)
		{
			lastClick = false;
			MenusPopupsManager.Instance.PopPopupOnStack();
		}
		ContinueArrow.gameObject.SetActive(false);
	}

}
