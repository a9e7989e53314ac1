using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// Each job run through the player's scenes, with the feed stand-in in-process.
public class JobTests
{
	FeedServer server;
	StringWriter output = new StringWriter();

	public JobTests()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Console.SetOut(output);
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "../../../../Assets");
		Player.Scenes();
		// A feed stand-in of its own, apart from the frame loop's context.
		SynchronizationContext.SetSynchronizationContext(null);
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		Player.feed = free.LocalEndpoint.ToString();
		free.Stop();
		server = new FeedServer(new Uri("http://" + Player.feed).Port);
	}

	static void Load(string scene, Action setup = null)
	{
		Engine.scenes["Test"] = Engine.scenes[scene] + setup;
		Application.LoadLevelAsync("Test");
		Engine.Frame(0.01f);
	}

	static List<GameObject> Named(string name) => Engine.objects.Where(o => o.name == name).ToList();
	static T Find<T>() => Engine.objects.Select(o => o.GetComponent<T>()).First(c => c != null);
	static List<GameObject> Posts(string text) => Named("Post(Clone)").Where(p => p.transform.FindChild("Text").GetComponent<TextMesh>().text == text).ToList();
	static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

	static void Frames(int count, float deltaTime)
	{
		for (int i = 0; i < count; i++)
			Engine.Frame(deltaTime);
	}

	// Frames of deltaTime while the sockets work in real time, until the condition holds.
	void Until(Func<bool> condition, float deltaTime = 0.02f)
	{
		for (int i = 0; !condition(); i++)
		{
			Assert.True(i < 1000, "timed out\n" + output.ToString());
			Thread.Sleep(10);
			Engine.Frame(deltaTime);
		}
	}

	void Send(string text, float lng = 0, float lat = 0)
	{
		SynchronizationContext.SetSynchronizationContext(null);
		server.Send($"{{\"text\":\"{text}\",\"place\":{{\"bounding_box\":{{\"coordinates\":[[[{lng},{lat}]]]}}}}}}");
	}

	int Opened() => output.ToString().Split("-WebSocket Open!").Length - 1;

	GameObject Show(string scene, string text, float lng = 0, float lat = 0, float deltaTime = 0.02f)
	{
		Load(scene);
		Until(() => Opened() == 1);
		Send(text, lng, lat);
		Until(() => Posts(text).Count > 0, deltaTime);
		return Posts(text)[0];
	}

	[Fact]
	public void LatLngPointsLieOnTheSphereWithYUp()
	{
		Near(new Vector3(0, 2, 0), Country.GetLatLngToPosition(90, 0, 2));
		Near(new Vector3(2, 0, 0), Country.GetLatLngToPosition(0, 0, 2));
		Near(new Vector3(0, 0, 2), Country.GetLatLngToPosition(0, 90, 2));
	}

	[Fact]
	public void BarsStandOutFromTheGlobeAndTheTrailingPairGivesNone()
	{
		Load("Bars");
		List<GameObject> bars = Named("Bar(Clone)");
		Assert.Equal(3, bars.Count);
		Assert.Same(Named("Globe")[0].transform, bars[1].transform.parent);
		Vector3 p = Country.GetLatLngToPosition(40.71f, -74f, 4.62f);
		Near(p, bars[1].GetComponent<LineRenderer>().positions[0]);
		Near(p + p.normalized * 2.5f, bars[1].GetComponent<LineRenderer>().positions[1]);
	}

	[Fact]
	public void RotatorTurnsByVDegreesASecond()
	{
		Load("Bars");
		Frames(99, 0.01f);
		Near(new Vector3(0.5f, 0, 0.866f), Named("Globe")[0].transform.forward);
	}

	[Fact]
	public void MapMarkersKeepTheirLinesFromTheOffsetToSizeFactor()
	{
		Load("Map", () => Find<JSONToMap>().offsetFactor = 1);
		JSONToMap map = Find<JSONToMap>();
		Assert.Equal(3, map.list.Count);
		Vector3 p = Country.GetLatLngToPosition(35.68f, 139.69f, 4.62f);
		Near(p - p.normalized, map.list[2].line.positions[0]);
		Near(p + p.normalized * 5, map.list[2].line.positions[1]);
	}

	[Fact]
	public void FlightsFifteenAFrameLandOnKnownCitiesAndGo()
	{
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		Load("Flights");
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Assert.Equal(2, Find<JSONToFlights>().flightList.Count);
		Assert.Contains("Atlantis^ZZ not found", output.ToString());
		List<GameObject> seen = new List<GameObject>();
		for (int i = 0; i < 20; i++)
		{
			List<GameObject> flying = Named("Trajectory(Clone)");
			Assert.Equal(15, flying.Except(seen).Count());
			Assert.All(flying, o => Assert.Equal(new Color(1, 0.6f, 0.1f), o.GetComponent<Renderer>().material.color));
			seen.AddRange(flying.Except(seen));
			Engine.Frame(0.1f);
		}
		List<GameObject> landed = seen.Except(Engine.objects).ToList();
		Assert.True(landed.Count > 100);
		Assert.All(landed, o => Assert.Contains(o.transform.position.ToString(), new[] { "(0.96, 3.01, -3.37)", "(3.04, 3.48, 0.12)" }));
	}

	[Fact]
	public void ToneIsASineOfItsFrequencyAndGainUnlessOff()
	{
		Engine.audioFile = Path.GetTempFileName();
		Load("Sound");
		Frames(100, 0.01f);
		float[] data = File.ReadAllBytes(Engine.audioFile).Chunk(4).Select(b => BitConverter.ToSingle(b)).ToArray();
		float[] left = data.Where((f, i) => i % 2 == 0).ToArray();
		Assert.Equal(left, data.Where((f, i) => i % 2 == 1));
		Assert.InRange(left.Max(), 0.0499f, 0.05f);
		int rises = Enumerable.Range(1, left.Length - 1).Count(i => left[i - 1] < 0 && left[i] >= 0);
		Assert.InRange(rises * 48000f / left.Length, 439, 441);
		Find<ProceduralSound>().isWorking = false;
		File.Delete(Engine.audioFile);
		Frames(10, 0.01f);
		Assert.All(File.ReadAllBytes(Engine.audioFile), b => Assert.Equal(0, b));
	}

	[Fact]
	public void KeysPlayTheFirstIdleSourceAndNothingWhenAllAreBusy()
	{
		Load("Sound");
		AudioSource[] sources = Find<TestSound>().GetComponentsInChildren<AudioSource>();
		Player.Act("a");
		Engine.Frame(0.1f);
		Player.Act("zer");
		Engine.Frame(0.1f);
		Assert.Equal(new[] { 1.1f, 1.3f, 1.5f }, sources.Select(s => s.pitch));
		Assert.Equal(new[] { -1f, -0.6f, -0.3f }, sources.Select(s => s.panStereo));
		Frames(9, 0.1f);
		Player.Act("u");
		Engine.Frame(0.1f);
		Assert.Equal(new[] { 2.3f, 1.3f, 1.5f }, sources.Select(s => s.pitch));
	}

	[Fact]
	public void MenuOpensAddressesAndKnownScenesOnly()
	{
		Load("Menu");
		GameObject menu = Named("Menu")[0];
		Player.Act("url http://127.0.0.1/help");
		Player.Act("open Nowhere");
		Engine.Frame(0.1f);
		Assert.Contains("OpenURL http://127.0.0.1/help", output.ToString());
		Assert.Contains("'Nowhere' couldn't be loaded", output.ToString());
		Assert.Contains(menu, Engine.objects);
		Player.Act("open Flights");
		Engine.Frame(0.1f);
		Assert.DoesNotContain(menu, Engine.objects);
		Assert.Single(Named("Flights"));
	}

	[Fact]
	public void FullscreenFixTogglesOnlyFullscreenOnAWideScreen()
	{
		Screen.resolutions = new[] { new Resolution { width = 1280 }, new Resolution { width = 2880 } };
		Load("Menu");
		Assert.False(Screen.fullScreen);
		Engine.Frame(0.1f);
		Assert.True(Screen.fullScreen);
		Screen.fullScreen = false;
		Load("Menu");
		Engine.Frame(0.1f);
		Assert.False(Screen.fullScreen);
		Screen.fullScreen = true;
		Screen.resolutions = new[] { new Resolution { width = 2048 } };
		Load("Menu");
		Assert.True(Screen.fullScreen);
	}

	[Fact]
	public void PostsShowOnTheGlobeNewestFirstOneABufferSpeed()
	{
		Load("Tweets", () => Find<WebSocketTweets>().bufferSpeed = 1);
		Until(() => Opened() == 1);
		Send("first");
		server.Send("hello");
		Send("second", 139.69f, 35.68f);
		IList<Tweet> buffer = (IList<Tweet>)typeof(WebSocketTweets).GetField("buffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Find<WebSocketTweets>());
		Until(() => buffer.Count == 2, 0);
		Until(() => Named("Post(Clone)").Count > 0);
		GameObject post = Posts("second").Single();
		float shown = Time.time;
		Vector3 p = Country.GetLatLngToPosition(35.68f, 139.69f, 5);
		Near(p, post.transform.position);
		Near(p.normalized * -1, post.transform.forward);
		Until(() => Posts("first").Count > 0);
		Assert.True(Time.time - shown >= 0.99f);
	}

	[Fact]
	public void PostsOnTheRoadLieFlatAtRadiusTwo()
	{
		GameObject post = Show("Road", "road", 2.35f, 48.85f);
		Vector3 p = Country.GetLatLngToPosition(48.85f, 2.35f, 2);
		p.z = 0;
		Near(p, post.transform.position);
		Near(Vector3.forward, post.transform.forward);
	}

	[Fact]
	public void PostMarkerGrowsFlattensAndGoesWhileItsTextMoves()
	{
		GameObject post = Show("Road", "boom", 0, 0, 0.001f);
		Transform text = post.transform.FindChild("Text");
		float x = text.position.x;
		Frames(5, 0.1f);
		Assert.InRange(post.transform.localScale.y, 0.5f, 0.52f);
		Assert.Equal(x - 0.5f, text.position.x, 3);
		Frames(10, 0.1f);
		Assert.InRange(post.transform.localScale.y, 0.48f, 0.5f);
		Assert.Equal(1, post.transform.localScale.z);
		Frames(6, 0.1f);
		Assert.DoesNotContain(post, Engine.objects);
	}

	[Fact]
	public void PostsAnimateTheNearestMapBarToTextLengthOverAHundredAndBack()
	{
		Load("Map");
		Until(() => Opened() == 1);
		JSONToMap map = Find<JSONToMap>();
		Vector3 p = map.list[1].line.transform.position;
		SynchronizationContext.SetSynchronizationContext(null);
		server.Send("{\"text\":\"x\",\"place\":null}");
		Send(new string('x', 50), -73, 40);
		Until(() => (map.list[1].line.positions[1] - p).magnitude < 4, 0.3f);
		Near(p + p.normalized * 0.5f, map.list[1].line.positions[1]);
		Engine.Frame(0.3f);
		Near(p + p.normalized * 0.1f, map.list[1].line.positions[1]);
		Vector3 paris = map.list[0].line.transform.position;
		Near(paris + paris.normalized * 5, map.list[0].line.positions[1]);
		Assert.DoesNotContain("Exception", output.ToString());
	}

	[Fact]
	public void EachRefreshReplacesTheSocketAndPostsStillArriveOnce()
	{
		Load("Tweets", () => Find<WebSocketTweets>().refreshTime = 0.3f);
		Until(() => Opened() >= 8);
		int opened = Opened();
		Until(() => Opened() > opened);
		Send("once");
		Until(() => Posts("once").Count > 0);
		Frames(20, 0.05f);
		Assert.Equal(1, Posts("once").Count);
	}

	[Fact]
	public void AttacksConnectAtOnceBitcoinsAfterATokenAndAClosedSceneUnsubscribes()
	{
		Show("Attacks", "attack");
		Assert.DoesNotContain("token", output.ToString());
		Load("Bars");
		Thread.Sleep(300);
		Send("after");
		Load("Bitcoins");
		Until(() => Posts("after").Count > 0);
		Assert.Contains("token ", output.ToString());
	}

	[Fact]
	public void WithNoServerTheErrorIsPrintedAndFramesGoOn()
	{
		string feed = Player.feed;
		Player.feed = "127.0.0.1:1";
		Load("Attacks");
		Until(() => output.ToString().Contains("-An error occured"));
		Load("Tweets");
		Until(() => output.ToString().Contains("NullReferenceException"));
		Frames(10, 0.1f);
		Assert.Contains("buffer.Count 0", output.ToString());
		Player.feed = feed;
	}
}
