/*
 * Decodes incoming posts the same way as the firehose listener but, instead of queuing them,
 * animates the bar of a JSONToMap component on the same object that lies nearest to each post.
 * Start looks up that component and starts AutoInit, which calls Init immediately and then every
 * refreshTime seconds.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System;

using System.Collections.Generic;
public class WebSocketTweets2 : WebSocketBase
{



    public GameObject tweetPrefab;




    public float refreshTime = 60;



    /// <summary>
    /// Fetched in Start from the same GameObject; AnimateNearestBar reads its list on every post.
    /// </summary>
    JSONToMap map;
    private List<Tweet> buffer;

    void Start()
    {

        buffer = new List<Tweet>();
        map = GetComponent<JSONToMap>();

        StartCoroutine(AutoInit());
    }

    IEnumerator AutoInit()
    {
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
                Tweet t = buffer[0];
                buffer.RemoveAt(0);
                AnimateNearestBar(t);
            }
            print("buffer.Count " + buffer.Count);
            // Waits one frame, so this loop takes at most one post per frame.
            yield return 0;
        }
    }

    protected override void OnOpen(BestHTTP.WebSocket.WebSocket obj)
    {
        base.OnOpen(obj);
        webSocket.Send("4firehose");
    }



    protected override void OnMessageReceived(BestHTTP.WebSocket.WebSocket ws, string message)
    {
        message = message.Replace("4{", "{");

        Hashtable jsonNode = (Hashtable)JSON.JsonDecode(message);
        if (jsonNode != null && jsonNode["place"] != null)
        {
            Hashtable geo = jsonNode["place"] as Hashtable;
            Hashtable bbox = geo["bounding_box"] as Hashtable;
            ArrayList coordinates = bbox["coordinates"] as ArrayList;
            coordinates = (coordinates[0] as ArrayList)[0] as ArrayList;

            Tweet tweet = new Tweet();

            tweet.lat = float.Parse(((double)coordinates[1]).ToString());
            tweet.lng = float.Parse(((double)coordinates[0]).ToString());
            tweet.text = (string)jsonNode["text"];
            // Each post animates its bar as soon as it is decoded.
            AnimateNearestBar(tweet);


        }


    }






    void AnimateNearestBar(Tweet tweet)
    {

        // Only bars closer than 1000 can be chosen; with an empty list or none that close, item
        // stays null.
        float dis= 1000;
        JSONToMap.BarItem item = null;
        foreach (JSONToMap.BarItem bar in map.list)
        {
            // Uses the sum of the lat and lng differences: a post at (10, 20) and a bar at (12,
            // 17) give 2 + 3 = 5.
            float d=Math.Abs(tweet.lat - bar.lat) + Math.Abs(tweet.lng - bar.lng);
            if (d<dis)
            {
                dis = d;
                item = bar;
            }
        }

        // The bar target is the text length / 100, so a 42-character post animates to 0.42.
        item.AnimateTo(tweet.text.Length);
    }




}
