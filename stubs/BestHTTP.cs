// Stand-in for BestHTTP: HTTPRequest and WebSocket handed on to .NET's HttpClient and ClientWebSocket, with only the
// members that src/ calls. Callbacks come back on the thread that started them, which the stand-in engine runs
// between frames.
using System;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace BestHTTP
{
	public class HTTPResponse
	{
		public int StatusCode;
		public string Message;
		public string DataAsText;
	}

	public class HTTPRequest
	{
		static HttpClient client = new HttpClient();
		Uri uri;
		Action<HTTPRequest, HTTPResponse> callback;
		public HTTPResponse Response;

		public HTTPRequest(Uri uri, Action<HTTPRequest, HTTPResponse> callback)
		{
			this.uri = uri;
			this.callback = callback;
		}

		// On failure the callback gets no response, as the library's does.
		public async void Send()
		{
			try
			{
				HttpResponseMessage m = await client.GetAsync(uri);
				Response = new HTTPResponse { StatusCode = (int)m.StatusCode, Message = m.ReasonPhrase, DataAsText = await m.Content.ReadAsStringAsync() };
			}
			catch (Exception e)
			{
				Console.WriteLine("HTTPRequest " + uri + " failed: " + e.Message);
			}
			callback(this, Response);
		}
	}
}

namespace BestHTTP.WebSocket
{
	public class WebSocket
	{
		ClientWebSocket socket = new ClientWebSocket();
		Uri uri;
		bool closed;
		public HTTPRequest InternalRequest;
		public Action<WebSocket> OnOpen;
		public Action<WebSocket, string> OnMessage;
		public Action<WebSocket, ushort, string> OnClosed;
		public Action<WebSocket, Exception> OnError;

		public WebSocket(Uri uri)
		{
			this.uri = uri;
			InternalRequest = new HTTPRequest(uri, null);
		}

		public async void Open()
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try
			{
				await socket.ConnectAsync(uri, CancellationToken.None);
				if (closed)
					socket.Abort();
				else
					Handle(() => OnOpen?.Invoke(this));
				while (true)
				{
					WebSocketReceiveResult r = await socket.ReceiveAsync(buffer, CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
					{
						Handle(() => OnClosed?.Invoke(this, (ushort)r.CloseStatus, r.CloseStatusDescription));
						return;
					}
					message.Write(buffer, 0, r.Count);
					if (!r.EndOfMessage)
						continue;
					string text = Encoding.UTF8.GetString(message.ToArray());
					message.SetLength(0);
					if (!closed)
						Handle(() => OnMessage?.Invoke(this, text));
				}
			}
			catch (Exception e)
			{
				if (!closed)
					OnError?.Invoke(this, e);
			}
		}

		// A handler's exception is printed and the socket goes on.
		static void Handle(Action handler)
		{
			try { handler(); }
			catch (Exception e) { Console.WriteLine(e); }
		}

		public void Send(string message) => socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);

		// No message reaches the scripts after Close; OnClosed follows when the server answers.
		public void Close()
		{
			closed = true;
			if (socket.State == WebSocketState.Open)
				socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
		}
	}
}
