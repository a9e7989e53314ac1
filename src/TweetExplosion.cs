/*
 * Animates a popup that grows in, shrinks away and destroys itself, while its Text child scrolls
 * sideways by speed every frame.
 */
using UnityEngine;
using DG.Tweening;

public class TweetExplosion : MonoBehaviour {

	public Transform Text;
	public float speed = -0.1f;

	public void Init(){
		transform.localScale = Vector3.zero;
		transform.DOScale (Vector3.one, 1.0f);
		// The one-second delay lets the grow tween finish before shrinking starts.
		transform.DOScale (new Vector3 (0, 0, 1), 1.0f).SetDelay(1f).OnComplete(OnComplete);
	}

	// Use this for initialization
	void Start () {
		Text = transform.FindChild ("Text"); 
	}
	
	// Update is called once per frame
	void Update () {
		Text.Translate (speed, 0, 0);
	}

	void OnComplete()
	{
		Destroy (gameObject);
	}
}
