/*
 * Draws random flight trajectories between cities. Start first builds a dictionary of Country
 * objects keyed by the city JSON's keys. It then reads every flight file under Resources/Flights
 * and keeps the flights whose two endpoints are both in that dictionary. Finally it launches five
 * Display coroutines that keep spawning trajectory prefabs for randomly picked flights.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class JSONToFlights : MonoBehaviour
{
	public TextAsset cityJson;
	public GameObject trajectoryPrefab;

	public Dictionary<string, Country> cityList;
	public List<Flight> flightList;


	public float radius = 4.62f;
	float sizeFactor = 5;
	public Color color;



	void Start()
	{
		cityList = new Dictionary<string, Country>();
		
		Hashtable obj = (Hashtable)JSON.JsonDecode(cityJson.text);
		foreach(DictionaryEntry item in obj)
		{
			ArrayList a = (ArrayList)item.Value;
			// The first two entries are passed as strings. The last two are parsed with the
			// invariant culture, so a decimal point reads the same in every locale.
			Country ci = new Country((string)a[0], (string)a[1], float.Parse((string)a[a.Count-2], CultureInfo.InvariantCulture), float.Parse((string)a[a.Count-1], CultureInfo.InvariantCulture));
			cityList.Add((string)item.Key, ci);
			
		}
		flightList = new List<Flight>();
		
		
		TextAsset[] jsons = Resources.LoadAll<TextAsset>("Flights");
		
		foreach(TextAsset json in jsons)
		{
			ArrayList obj2 = (ArrayList)JSON.JsonDecode(json.text);

			foreach(ArrayList item in obj2)
			{

				// The lookup key joins entry 2 and entry 1 with "^", so it must match the key
				// format used in the city JSON. Entries 4 and 3 form the arrival key.
				Country cFrom = GetCity(item[2] + "^" + item[1]);
				Country cTo = GetCity(item[4] + "^" + item[3]);
				if (cFrom == null || cTo == null )
				{
					continue;
					}
					else
					{
					Flight f = new Flight(cFrom, cTo);
					flightList.Add(f);
					}
				
			}
		}


		print(flightList.Count);

		// There are five concurrent coroutines of three trajectories each, so 15 trajectories are
		// added every frame.
		for (int i=0;i<5;i++)
			StartCoroutine(Display());

	}


	Country GetCity(string p)
	{
		if (cityList.ContainsKey(p))
			return cityList[p];

		print(p + " not found");
		return null;
	}




	IEnumerator Display()
	{


		while (true)
		{
			for (int i = 0; i < 3; i++)
			{
				// Any stored flight can be picked again, so repeats are expected.
				AddTrajectory(flightList[Random.Range(0, flightList.Count)]);
			}
			yield return 1;
		}
	}



	void AddTrajectory(Flight f)
	{
		GameObject o = Instantiate(trajectoryPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		Trajectoire traj = o.GetComponent<Trajectoire>();
		o.transform.parent = transform;
		traj.ApplyColor(color);

		// The departure country goes through GotoNow before the arrival goes through Goto.
		traj.GotoNow(f.from);
		traj.Goto(f.to);
	}
	
	public class Flight
	{
		public Country from;
		public Country to;

		public Flight(Country cFrom, Country cTo)
		{
			from = cFrom;
			to = cTo;
		}
	}

}
