/*
 * Writes a sine tone into the audio filter buffer while isWorking is set, carrying phase across
 * calls so buffers join without clicks.
 */
using UnityEngine;

public class ProceduralSound : MonoBehaviour {

	public float frequency = 440f;
	public float gain = 0.05f;
	public float sampling_frequency = 48000f;
		
	float increment;
	float phase;
	public bool isWorking = false;

	void OnAudioFilterRead(float[] data, int channels){
		if (!isWorking) {
			return;
		}

		// Radians per sample: 440 Hz at 48000 gives about 0.0576.
		increment = frequency * 2 * Mathf.PI / sampling_frequency;
			
		for (int i = 0; i < data.Length; i += channels) {
			phase = phase + increment;

			data [i] = gain * Mathf.Sin (phase);

			if (channels == 2) {
				data [i + 1] = data [i];
			}
			if (phase > 2 * Mathf.PI)
				phase -= 2 * Mathf.PI;
		}
	}
}
