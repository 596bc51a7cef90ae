/*
 * One entry of the latest-news list the menu fetches from the score server as a JSON array,
 * newest first. The public field names are the JSON keys.
 */

public class NewsItem
{
	/// <summary>
	/// Grows with each new item; the newest id is kept in PlayerPrefs "LatestNews".
	/// </summary>
	public int id;
	public string date = string.Empty;
	public string title = string.Empty;
	public string text = string.Empty;
}
