/*
 * Selects or unselects a tab by setting its Toggle's isOn, and hides the optional help frame on
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITabToggle : MonoBehaviour
{
	public Image icon;
	public Toggle tabToggle;

	public GameObject helpFrame;

	void Awake()
	{
		if (helpFrame)
		{ 
		helpFrame.SetActive(false);
		}
	}


	public void SelectTab()
	{
		tabToggle.isOn = true;
	}

	public void UnselectTab()
	{
		tabToggle.isOn = false;
	}
} 
