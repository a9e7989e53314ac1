using UnityEngine;

public class Country
{
	public string name;
	public string code;
	public float lat;
	public float lng;

	public Country(string name, string code, float lat, float lng)
	{
		this.name = name;
		this.code = code;
		this.lat = lat;
		this.lng = lng;
	}

	/// <summary>
	/// The point at lat, lng on the sphere of that radius centred on the origin, y up: latitude 90 gives (0, radius, 0).
	/// </summary>
	public static Vector3 GetLatLngToPosition(float lat, float lng, float radius)
	{
		float phi = lat * Mathf.Deg2Rad;
		float theta = lng * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(phi) * Mathf.Cos(theta), Mathf.Sin(phi), Mathf.Cos(phi) * Mathf.Sin(theta)) * radius;
	}
}
