// Stand-in for the live feed servers that WebSocketBase talks to, on 127.0.0.1: a GET such as /socket.io/1/ answers a
// new token and ":", and each line of standard input goes, as "4" and the line, to every WebSocket that has sent "4firehose".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

public class FeedServer
{
	HttpListener listener = new HttpListener();
	List<WebSocket> subscribers = new List<WebSocket>();
	List<string> waiting = new List<string>();

	public FeedServer(int port)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Accept();
	}

	static void Main(string[] args)
	{
		FeedServer server = new FeedServer(args.Length > 0 ? int.Parse(args[0]) : 8003);
		string line;
		while ((line = Console.ReadLine()) != null)
			server.Send(line);
		Thread.Sleep(Timeout.Infinite);
	}

	async void Accept()
	{
		while (true)
			Serve(await listener.GetContextAsync());
	}

	async void Serve(HttpListenerContext context)
	{
		WebSocket socket = null;
		try
		{
			if (!context.Request.IsWebSocketRequest)
			{
				context.Response.Close(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N") + ":"), false);
				return;
			}
			socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
			byte[] buffer = new byte[1024];
			WebSocketReceiveResult r;
			while ((r = await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
			{
				if (Encoding.UTF8.GetString(buffer, 0, r.Count) != "4firehose")
					continue;
				lock (this)
				{
					subscribers.Add(socket);
					waiting.ForEach(Send);
					waiting.Clear();
				}
			}
			lock (this)
				subscribers.Remove(socket);
			await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("FeedServer: " + e.Message);
			lock (this)
				subscribers.Remove(socket);
		}
	}

	// Lines sent while nobody has subscribed wait for the first subscriber.
	public void Send(string line)
	{
		lock (this)
		{
			if (subscribers.Count == 0)
				waiting.Add(line);
			foreach (WebSocket s in subscribers.ToArray())
			{
				try { s.SendAsync(Encoding.UTF8.GetBytes("4" + line), WebSocketMessageType.Text, true, CancellationToken.None).Wait(); }
				catch (Exception) { subscribers.Remove(s); }
			}
		}
	}
}
