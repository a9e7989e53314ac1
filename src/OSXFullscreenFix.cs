/*
 * At startup in fullscreen, if the last listed resolution is wider than 2048, fullscreen is
 * switched off and back on, waiting one frame after each change.
 */
using UnityEngine;
using System.Collections;

public class OSXFullscreenFix : MonoBehaviour {
	IEnumerator Start()
	{
		if (Screen.fullScreen == true )
		{
			Resolution[] resolutions = Screen.resolutions;
			if (resolutions.Length > 0 && resolutions[resolutions.Length - 1].width > 2048 )
			{
				Screen.fullScreen = false;
				yield return 1;
				Screen.fullScreen = true;
				yield return 1;
			}
		}
	}

	void Update()
	{
	}
}
