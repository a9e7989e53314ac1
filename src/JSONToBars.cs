/*
 * Reads a flat list of numbers from a JSON asset and plants one bar per (lat, lng, value) triple
 * on a sphere of the given radius. Start walks the decoded array and builds BarItems. AddMarker
 * turns each item into a prefab instance whose LineRenderer sticks out from the surface. Display
 * can drain list one item per frame, but Start does not add to list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JSONToBars : MonoBehaviour
{

	public GameObject markerPrefab;
	public TextAsset json;

	public float radius = 4.62f;
	public float sizeFactor = 5;
	public List<BarItem> list;

	IEnumerator Start()
	{
		list = new List<BarItem>();
	
		// The data used is the second entry of the third top-level element. It is read as
		// consecutive triples, so the values at 0, 3, 6… are latitudes.
		ArrayList obj = (ArrayList)JSON.JsonDecode(json.text);
		ArrayList obj2000 = (ArrayList)obj[2];
		ArrayList obj2000Values = (ArrayList)obj2000[1];


		// ex counts 0, 1, 2 inside the current triple. If the count isn't a multiple of three, the
		// trailing one or two values never reach ex > 2 and are dropped.
		int ex = 0;
		BarItem item = new BarItem();
		for (int i=0; i<obj2000Values.Count; i++)
		{
			if (ex == 0)
				item = new BarItem();
			if (ex == 0)
				item.lat = System.Convert.ToSingle(obj2000Values[i]);
			if (ex == 1)
				item.lng = System.Convert.ToSingle(obj2000Values[i]);
			if (ex == 2)
				item.value = System.Convert.ToSingle(obj2000Values[i]);

			ex ++;

			if (ex > 2)
			{
				AddMarker(item);
				ex = 0;
			}
		}
		yield return 0;


	}



	IEnumerator Display()
	{
		// Takes items from the front and yields after each one, so one marker is created per frame
		// until list is empty.
		while (list.Count > 0)
		{
			BarItem item = list[0];
			list.RemoveAt(0);
			AddMarker(item);
			yield return true;
			
		}
	}




	GameObject AddMarker(BarItem item)
	{

		GameObject o = Instantiate(markerPrefab) as GameObject;

		o.transform.parent = transform;
		o.transform.position = Country.GetLatLngToPosition(item.lat, item.lng, radius);
		// Facing along the position vector makes forward point straight out from the origin, so
		// the bar grows outward.
		o.transform.rotation = Quaternion.LookRotation(o.transform.position);
		LineRenderer lr = o.GetComponent<LineRenderer>();
		lr.SetPosition(0, o.transform.position);
		lr.SetPosition(1,o.transform.position + item.value * sizeFactor * o.transform.forward);

		return o;
	}

	
	public class BarItem
	{
		public float lat;
		public float lng;
		public float value;
	}
}
