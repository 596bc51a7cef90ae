/*
 * Plain holder for one level's own and average rating.
 */
using UnityEngine;

public class Rating{
	public string level;
	public int userRating;
	public int averageRating;

	public Rating()
	{

	}
}
