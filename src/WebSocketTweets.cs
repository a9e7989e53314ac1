/*
 * Receives posts over a WebSocket, keeps those that have a place, and shows each one as a spawned
 * prefab at a position derived from the place's coordinates. Start creates the shared buffer and
 * launches two endless coroutines: AutoInit calls Init immediately and then every refreshTime
 * seconds, and Display takes at most one post off the buffer per bufferSpeed seconds. OnOpen sends
 * a text message on every open, and OnMessageReceived decodes each message and inserts the post at
 * the front of the buffer. AddTweet places the prefab according to mode and fills in its text.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;

using System.Collections.Generic;


public class WebSocketTweets : WebSocketBase
{

    /// <summary>
    /// Chooses placement in AddTweet: Planet uses radius 5 and turns the object toward the origin,
    /// while any other value uses radius 2 and flattens z to 0.
    /// </summary>
    public DisplayMode mode;

    /// <summary>
    /// Seconds between Display ticks; each tick shows at most one post, so 0.1 drains at most ten
    /// posts per second.
    /// </summary>
    public float bufferSpeed = 0.1f;

    /// <summary>
    /// Seconds between Init calls in AutoInit.
    /// </summary>
    public float refreshTime = 60;

    public GameObject tweetPrefab;

    /// <summary>
    /// Shared by OnMessageReceived, which inserts at index 0, and Display, which also takes index
    /// 0, so the newest post is shown first.
    /// </summary>
    private List<Tweet> buffer;

    void Start()
    {
        buffer = new List<Tweet>();
        StartCoroutine(Display());
        StartCoroutine(AutoInit());
    }

    IEnumerator AutoInit()
    {
        // Never exits on its own; it runs until Unity stops the coroutine, such as when the object
        // is destroyed.
        while (true)
        {
            Init();
            yield return new WaitForSeconds(refreshTime);

        }
    }

    IEnumerator Display()
    {
        while (true)
        {
            if (buffer.Count > 0)
            {
                // With buffer [A] and then B arriving, the buffer becomes [B, A], so this tick
                // shows B and A waits.
                Tweet t = buffer[0];
                buffer.RemoveAt(0);
                AddTweet(t);
            }
            print("buffer.Count " + buffer.Count);
            yield return new WaitForSeconds(bufferSpeed);
        }
    }

    protected override void OnOpen(BestHTTP.WebSocket.WebSocket obj)
    {
        base.OnOpen(obj);
        webSocket.Send("4firehose");
    }



    protected override void OnMessageReceived(BestHTTP.WebSocket.WebSocket ws, string message)
    {
        // Removes the "4" in front of the opening brace so that JsonDecode can read the rest as a
        // JSON object.
        message = message.Replace("4{", "{");

        Hashtable jsonNode = (Hashtable)JSON.JsonDecode(message);
        // Posts without a place are dropped here.
        if (jsonNode != null && jsonNode["place"] != null)
        {
            string text = jsonNode["text"] as string;
            Hashtable geo = jsonNode["place"] as Hashtable;
            Hashtable bbox = geo["bounding_box"] as Hashtable;
            ArrayList coordinates = bbox["coordinates"] as ArrayList;
            // The bounding box follows GeoJSON: coordinates[0] is the ring and its [0] is the
            // first vertex, [lng, lat], so one corner stands in for the place.
            coordinates = (coordinates[0] as ArrayList)[0] as ArrayList;

            Tweet tweet = new Tweet();

            // Index 1 is latitude and index 0 is longitude, following GeoJSON order; each double
            // is converted to float by way of its string form.
            tweet.lat = float.Parse(((double)coordinates[1]).ToString());
            tweet.lng = float.Parse(((double)coordinates[0]).ToString());
            tweet.text = text;
            buffer.Insert(0, tweet);
        }




    }






    float GetRandomLatLng()
    {
        // Random.value lies in [0, 1], so the result lies in [-2, 2].
        return (UnityEngine.Random.value - 0.5f) * 4;
    }

    public enum DisplayMode
    {
        Planet,
        Road,
    }


    /// <summary>
    /// Maps each listed string to a fixed colour and any other string to red; every result gets
    /// alpha 0.3.
    /// </summary>
    Color GetColorByType(string type)
    {
        Color c;
        switch (type)
        {
            case "8888":
            case "17336":
            case "3389":
            case "54210":
            case "21460":
                c = new Color(0.3f, 0.2f, 0.1f);
                break;
            case "39566":
            case "54916":
            case "8080":
            case "7900":
            case "3378": 
                c = new Color(0.1f, 0.2f, 0.6f);
                break;

            case "2030":
            case "21":
            case "17500":
            case "57314":
            case "53":
                c = new Color(0.8f, 0.8f, 0.1f);
                break;
            case "1947":
            case "445":
            case "5790":
            case "178":
            case "2264":
                c = new Color(0.1f, 0.8f, 0.8f);
                break;
            case "6666":
            case "23": 
            case "1":
            case "2222":
            case "5901":
                c = Color.cyan;
                break;
            case "443"://https
            case "64461":
            case "8148":
            case "32704":
            case "22":
            case "23546":
                c = Color.green;
                break;
            case "514":
            case "13017":
            case "37610":
            case "2688":
            case "40150":
            case "15470":
                c = Color.blue;
                break;
            case "80":
            case "8118":
            case "1433":
            case "7166":
            case "8184":
                c = Color.yellow;
                break;
            default:
                c = Color.red;
                break;
        }
        c.a = 0.3f;

        return c;
    }

    void AddTweet(Tweet tweet)
    {
        Vector3 position = Vector3.zero;
        GameObject tweetObj = null;

        if (mode == DisplayMode.Planet)
        {
            position = Country.GetLatLngToPosition(tweet.lat, tweet.lng, 5);

            tweetObj = (GameObject)Instantiate(tweetPrefab, position, Quaternion.identity);

            // Points the object's forward axis from its position toward the origin, so on the
            // planet it faces the centre.
            tweetObj.transform.rotation = Quaternion.LookRotation(Vector3.zero - tweetObj.transform.position);



        }
        else
        {
            position = Country.GetLatLngToPosition(tweet.lat, tweet.lng, 2);
            // Road mode drops depth so every post lies on the z = 0 plane.
            position.z = 0;
            tweetObj = (GameObject)Instantiate(tweetPrefab, position, Quaternion.identity);

        }





        // The prefab must have a child named "Text" carrying a TextMesh and a TweetExplosion on
        // its root, or these lookups fail.
        Transform t = tweetObj.transform.FindChild("Text");
        TextMesh tm = t.gameObject.GetComponent<TextMesh>();
        tm.text = tweet.text;


        TweetExplosion te = tweetObj.GetComponent<TweetExplosion>();
        te.Init();
    }




}
