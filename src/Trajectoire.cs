using UnityEngine;
using DG.Tweening;

public class Trajectoire : MonoBehaviour
{
	public float radius = 4.62f;
	public float height = 1;
	public float duration = 1;

	Vector3 from;

	public void ApplyColor(Color color)
	{
		GetComponent<Renderer>().material.color = color;
	}

	public void GotoNow(Country city)
	{
		from = Country.GetLatLngToPosition(city.lat, city.lng, radius);
		transform.position = from;
	}

	/// <summary>
	/// Flies from the current city to this one along an arc that rises height above the globe, then destroys itself.
	/// </summary>
	public void Goto(Country city)
	{
		Vector3 to = Country.GetLatLngToPosition(city.lat, city.lng, radius);
		float t = 0;
		DOTween.To(() => t, x => t = x, 1, duration)
			.OnUpdate(() => transform.position = Vector3.Lerp(from, to, t).normalized * (radius + height * Mathf.Sin(t * Mathf.PI)))
			.OnComplete(() => Destroy(gameObject));
	}
}
