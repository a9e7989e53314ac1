/*
 * Opens a WebSocket chosen by type and passes its messages to subclasses through
 * OnMessageReceived. For TWEETS and BITCOINS, Init first sends an HTTP GET with a timestamp query,
 * and the reply yields a token before StartSocket connects; ATTACKS connects at once. Only one
 * socket is held at a time: a new one closes the old, the close and error handlers clear the
 * field, and OnDestroy unhooks the handlers and closes the socket. Init, callable from subclasses,
 * starts the sequence.
 */
using UnityEngine;
using BestHTTP.WebSocket;
using BestHTTP;

public class WebSocketBase : MonoBehaviour {

	public enum SocketType {
		ATTACKS,
		TWEETS,
		BITCOINS
	}

	public SocketType type;
	public string tweetsHost = "tweetping.net";
	public string bitcoinsTokenHost = "203.0.113.10:8003";
	public string attacksHost = "203.0.113.20:443";
	public string bitcoinsUrl = "wss://ws.blockchain.info/inv";
	protected WebSocket webSocket;

	string token = "";
	void OnDestroy() {
		print ("OnDestroy" + webSocket);
		if (webSocket == null) return;

		webSocket.OnOpen -= OnOpen;
		webSocket.OnMessage -= OnMessageReceived;
		webSocket.OnClosed -= OnClosed;
		webSocket.OnError -= OnError;
		webSocket.Close();
	}

	
	protected void Init() {
		if (type == SocketType.TWEETS) {
			HTTPRequest request = new HTTPRequest (new System.Uri("http://"+tweetsHost+"/socket.io/1/?t="+GetTimeStamp()), OnGet);
			request.Send ();
		} else if (type == SocketType.BITCOINS) {
			HTTPRequest request = new HTTPRequest (new System.Uri("http://"+bitcoinsTokenHost+"/socket.io/1/?t="+GetTimeStamp()), OnGet);
			request.Send();
		} else {
			StartSocket();
		}
		print (GetTimeStamp());
	}

	void OnGet (HTTPRequest request, HTTPResponse response)
	{
		print (response.DataAsText);
		// The token is the reply text before its first colon, so "abc:25:60" gives "abc"; a reply
		// with no colon makes IndexOf return -1 and Substring throw.
		token = response.DataAsText.Substring(0, response.DataAsText.IndexOf(':'));
		print ("token "+token);
		StartSocket ();
	}

	private void StartSocket(){
		string path = string.Empty;
		print (token);
		switch (type) {
		case SocketType.TWEETS:
			path = "ws://"+tweetsHost+"/engine.io/?EIO=3&transport=websocket";
			break;
		case SocketType.ATTACKS:
			path = "ws://"+attacksHost+"/";
			break;
		case SocketType.BITCOINS:
			path = bitcoinsUrl;
			break;
		}
		// Closing and dropping the previous socket keeps a single connection when StartSocket runs
		// again.
		if (webSocket != null) {
			webSocket.Close ();
			webSocket = null;
		}
		print ("uri "+path);
		webSocket = new WebSocket (new System.Uri(path));

		// Handlers are attached before Open; OnDestroy detaches these same four.
		webSocket.OnOpen += OnOpen;
		webSocket.OnMessage += OnMessageReceived;
		webSocket.OnClosed += OnClosed;
		webSocket.OnError += OnError;
		webSocket.Open();
	}

	protected void OnClosed(WebSocket ws, ushort code, string message)
	{
		print(string.Format("-WebSocket closed! Code: {0} Message: {1}\n", code, message));
		// Clearing the field lets OnDestroy skip a socket that is already closed; a replaced socket leaves its successor.
		if (ws == webSocket)
			webSocket = null;
	}

	/// <summary>
	/// Called if an error occured.
	/// </summary>
	protected void OnError(WebSocket ws, System.Exception ex) {
		string errorMsg = string.Empty;
		if (ws.InternalRequest.Response != null)
			errorMsg = string.Format("Status Code from Server: {0} and Message: {1}", ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);
		
		print(string.Format("-An error occured: {0}\n", (ex != null ? ex.Message : "Unknown Error " + errorMsg)));

		// This mirrors OnClosed, so OnDestroy will not try to close a socket that has already
		// failed.
		if (ws == webSocket)
			webSocket = null;
	}

	protected virtual void OnMessageReceived (WebSocket ws, string message)
	{
	}

	protected virtual void OnOpen (WebSocket obj)
	{
		print ("-WebSocket Open!\n");
	}


	protected int GetTimeStamp() {
		// Returns whole seconds since the Unix epoch, truncated to int, which Init sends as a
		// query value in its requests.
		return (int)(System.DateTime.UtcNow - new System.DateTime (1970, 1, 1)).TotalSeconds;
	}
}
