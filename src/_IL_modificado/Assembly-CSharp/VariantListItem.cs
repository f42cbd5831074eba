/*
 * Holds a Variant reference; Start and SelectMe are empty.
 */
using UnityEngine;

public class VariantListItem : MonoBehaviour 
{
	private void Start()
	{
	}

	public void SelectMe()
	{
	}

	public Variant myVariant;
}
