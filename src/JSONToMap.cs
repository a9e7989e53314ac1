/*
 * Parses (lat, lng, value) triples from a JSON asset in the same way as the bar version. Each
 * triple becomes a marker with a fixed-length LineRenderer, and the BarItem keeps that line. Later
 * calls to AnimateTo can pulse the line's length with a DOTween tween.
 */
using UnityEngine;
using System.Collections;
using ParticlePlayground;
using System.Collections.Generic;
using DG.Tweening;

public class JSONToMap : MonoBehaviour
{
	public GameObject markerPrefab;
	public TextAsset json;
	public PlaygroundParticlesC ppc;

	public List<BarItem> list;
	public float radius = 4.62f;
	public float offsetFactor = 0;
	public float sizeFactor = 5;

	IEnumerator Start()
	{
		list = new List<BarItem>();
	
		ArrayList obj = (ArrayList)JSON.JsonDecode(json.text);
		ArrayList obj2000 = (ArrayList)obj[2];
		ArrayList obj2000Values = (ArrayList)obj2000[1];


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
				LineRenderer lr = AddMarker(item);
				// Storing the line lets AnimateTo on this item move its end point later. list then
				// holds every marker built from the file.
				item.line = lr;
				list.Add(item);
				ex = 0;
			}
		}
		yield return 0;


	}



	IEnumerator Display()
	{
		while (list.Count > 0)
		{
			BarItem item = list[0];
			list.RemoveAt(0);
			AddMarker(item);
			yield return true;
			
		}
	}




	LineRenderer AddMarker(BarItem item)
	{

		GameObject o = Instantiate(markerPrefab) as GameObject;

		o.transform.parent = transform;
		Vector3 pos = Country.GetLatLngToPosition(item.lat, item.lng, radius);
		o.transform.position = pos;
		o.transform.rotation = Quaternion.LookRotation(o.transform.position);
		LineRenderer lr = o.GetComponent<LineRenderer>();
		

		// The line starts offsetFactor behind the surface point and ends sizeFactor in front, so
		// here its length ignores value.
		lr.SetPosition(0, o.transform.position - offsetFactor * o.transform.forward);
		lr.SetPosition(1,o.transform.position + sizeFactor * o.transform.forward);


		return lr;
	}

	
	public class BarItem
	{
		public float lat;
		public float lng;
		public float value;
		public LineRenderer line;

		Tweener tween;
		float size = .1f;

		/// <summary>
		/// Resets size to 0.1 and kills any running tween, then tweens size to p × 0.01 over 0.3 s.
		/// The two yoyo loops go out and back, so p = 50 peaks at 0.5 and returns to 0.1.
		/// </summary>
		public void AnimateTo(int p)
		{
			size = .1f;
			if (tween != null)
				tween.Kill();
			tween = 
				DOTween.To(()=> size, 
					        x => size = x, p * .01f,.3f)
			.SetLoops(2,LoopType.Yoyo)
			.OnUpdate(OnUpdate);
		}


		void OnUpdate()
		{
			// Only the end point moves, and it starts at the transform position, not at the offset
			// start.
			line.SetPosition(1,line.transform.position + size * line.transform.forward);
	    }
	}
}
