// The player: builds each scene as the editor's scene holds it, runs the frame loop in real time, takes each line of
// standard input as a user action and prints the live objects at the end.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Player
{
	public static string feed = "127.0.0.1:8003";

	static void Main(string[] args)
	{
		string screen = Environment.GetEnvironmentVariable("SCREEN");
		if (screen != null)
			Screen.resolutions = screen.Split(',').Select(w => new Resolution { width = int.Parse(w) }).ToArray();
		Engine.audioFile = "audio.raw";
		ConcurrentQueue<string> input = new ConcurrentQueue<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				input.Enqueue(line);
		}) { IsBackground = true }.Start();
		Scenes();
		Application.LoadLevelAsync(args[0]);
		Stopwatch clock = Stopwatch.StartNew();
		for (float last = 0; last < (args.Length > 1 ? float.Parse(args[1]) : 10);)
		{
			Thread.Sleep(15);
			while (input.TryDequeue(out string line))
				Act(line);
			float now = (float)clock.Elapsed.TotalSeconds;
			Engine.Frame(now - last);
			last = now;
		}
		foreach (GameObject o in Engine.objects)
		{
			string s = o.name + " " + o.transform.position + " " + o.transform.rotation + " " + o.transform.localScale;
			LineRenderer line = o.GetComponent<LineRenderer>();
			if (line != null)
				s += " line " + line.positions[0] + " " + line.positions[1];
			if (o.GetComponent<Renderer>() != null)
				s += " colour " + o.GetComponent<Renderer>().material.color;
			if (o.GetComponent<TextMesh>() != null)
				s += " text " + o.GetComponent<TextMesh>().text;
			Console.WriteLine(s);
		}
	}

	// "open NAME" and "url ADDRESS" click the menu's buttons; any other line is keys pressed.
	public static void Act(string line)
	{
		Menu menu = Engine.objects.Select(o => o.GetComponent<Menu>()).FirstOrDefault(m => m != null);
		if (menu != null && line.StartsWith("open "))
			menu.OpenScene(line.Substring(5));
		else if (menu != null && line.StartsWith("url "))
			menu.OpenUrl(line.Substring(4));
		else
			foreach (char c in line)
				Engine.keys.Add(c.ToString());
	}

	public static void Scenes()
	{
		Engine.scenes["Bars"] = () =>
		{
			GameObject globe = new GameObject("Globe");
			JSONToBars bars = globe.AddComponent<JSONToBars>();
			bars.markerPrefab = Bar();
			bars.json = Asset("globe.json");
			globe.AddComponent<rotator>().v = new Vector3(0, 30, 0);
		};
		Engine.scenes["Map"] = () =>
		{
			GameObject globe = new GameObject("Globe");
			JSONToMap map = globe.AddComponent<JSONToMap>();
			map.markerPrefab = Bar();
			map.json = Asset("globe.json");
			WebSocketTweets2 feed = Feed(globe.AddComponent<WebSocketTweets2>(), WebSocketBase.SocketType.TWEETS);
			feed.tweetPrefab = Post();
		};
		Engine.scenes["Flights"] = () =>
		{
			JSONToFlights flights = new GameObject("Flights").AddComponent<JSONToFlights>();
			flights.cityJson = Asset("cities.json");
			flights.color = new Color(1, 0.6f, 0.1f);
			GameObject trajectory = new GameObject("Trajectory");
			trajectory.AddComponent<Renderer>();
			trajectory.AddComponent<Trajectoire>();
			flights.trajectoryPrefab = Prefab(trajectory);
		};
		Engine.scenes["Sound"] = () =>
		{
			GameObject sound = new GameObject("Sound");
			sound.AddComponent<ProceduralSound>().isWorking = true;
			sound.AddComponent<TestSound>();
			for (int i = 0; i < 3; i++)
				new GameObject("Source" + i).AddComponent<AudioSource>().transform.parent = sound.transform;
		};
		Engine.scenes["Menu"] = () =>
		{
			GameObject menu = new GameObject("Menu");
			menu.AddComponent<Menu>();
			menu.AddComponent<OSXFullscreenFix>();
		};
		Engine.scenes["Tweets"] = () => Tweets(WebSocketBase.SocketType.TWEETS, WebSocketTweets.DisplayMode.Planet);
		Engine.scenes["Road"] = () => Tweets(WebSocketBase.SocketType.TWEETS, WebSocketTweets.DisplayMode.Road);
		Engine.scenes["Attacks"] = () => Tweets(WebSocketBase.SocketType.ATTACKS, WebSocketTweets.DisplayMode.Planet);
		Engine.scenes["Bitcoins"] = () => Tweets(WebSocketBase.SocketType.BITCOINS, WebSocketTweets.DisplayMode.Planet);
	}

	static void Tweets(WebSocketBase.SocketType type, WebSocketTweets.DisplayMode mode)
	{
		WebSocketTweets tweets = Feed(new GameObject(type + " " + mode).AddComponent<WebSocketTweets>(), type);
		tweets.mode = mode;
		tweets.tweetPrefab = Post();
	}

	// Every address of the feed points at the feed stand-in on this machine.
	static T Feed<T>(T socket, WebSocketBase.SocketType type) where T : WebSocketBase
	{
		socket.type = type;
		socket.tweetsHost = socket.bitcoinsTokenHost = socket.attacksHost = feed;
		socket.bitcoinsUrl = "ws://" + feed + "/inv";
		return socket;
	}

	static TextAsset Asset(string name) => new TextAsset(File.ReadAllText(Path.Combine(Application.dataPath, name)));

	static GameObject Bar()
	{
		GameObject bar = new GameObject("Bar");
		bar.AddComponent<LineRenderer>();
		return Prefab(bar);
	}

	static GameObject Post()
	{
		GameObject post = new GameObject("Post");
		post.AddComponent<TweetExplosion>();
		GameObject text = new GameObject("Text");
		text.AddComponent<TextMesh>();
		text.transform.parent = post.transform;
		return Prefab(post);
	}

	// A prefab is not in the scene: it neither starts nor updates.
	static GameObject Prefab(GameObject o)
	{
		foreach (Transform t in o.transform.Tree())
			Engine.objects.Remove(t.gameObject);
		return o;
	}
}
