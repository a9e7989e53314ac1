public class Tweet
{
	public float lat;
	public float lng;
	public string text;
}
