/*
 * Shrinks the attached UI image vertically to nothing and then destroys its GameObject. Start
 * records the starting height and removes any Button so the collapsing item can no longer be
 * clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MechlabItemRemoval : MonoBehaviour
{
	private Image main;

	private float height;

	private float maxHeight;

	private void Start()
	{
		main = base.gameObject.GetComponent<Image>();
		height = main.rectTransform.rect.height;
		maxHeight = height;
		Button component = ((Component)main).gameObject.GetComponent<Button>();
		if ((UnityEngine.Object)component != (UnityEngine.Object)null)
		{
			component.onClick.RemoveAllListeners();
			UnityEngine.Object.Destroy(component);
		}
		main.raycastTarget = false;
	}

	private void Update()
	{
		// The speed scales with the starting height, so any item collapses in about 1/8 second.
		// For example, 64 units shrink at 512 units per second.
		height = Mathf.MoveTowards(height, 0f, Time.deltaTime * (maxHeight * 8f));
		main.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		if (height <= 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
