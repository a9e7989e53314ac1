/*
 * Maps seven keys to pitch and pan pairs and plays each press on the first idle AudioSource among
 * this object's children, so presses overlap up to the number of sources.
 */
using UnityEngine;

public class TestSound : MonoBehaviour {

	AudioSource[] audios;
	public UnityEngine.Audio.AudioMixer am;

	// Use this for initialization
	void Start () {
		audios = GetComponentsInChildren<AudioSource> ();		
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown ("a")) {
			SetParam(1.1f, -1f);
		}
		if (Input.GetKeyDown ("z")) {
			SetParam(1.3f, -0.6f);
		}
		if (Input.GetKeyDown ("e")) {
			SetParam(1.5f, -0.3f);
		}
		if (Input.GetKeyDown ("r")) {
			SetParam(1.7f, 0f);
		}
		if (Input.GetKeyDown ("t")) {
			SetParam(1.9f, 0.4f);
		}
		if (Input.GetKeyDown ("y")) {
			SetParam(2f, 0.7f);
		}
		if (Input.GetKeyDown ("u")) {
			SetParam(2.3f, 1f);
		}
	}

	private void SetParam(float pitch, float pan) {
		foreach (AudioSource a in audios) {
			// Only an idle source is reused; if all are playing, the press is dropped.
			if (!a.isPlaying) {
				a.pitch = pitch;
				a.panStereo = pan;
				a.Play();
				break;
			}
		}
	}
}
