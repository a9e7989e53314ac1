/*
 * UI hooks: one loads a scene asynchronously by name, the other opens a URL.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{

	public void OpenScene(string name)
	{
		Application.LoadLevelAsync(name);
	}
	
	public void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}
	}
