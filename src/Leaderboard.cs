/*
 * Maps a Parse "Leaderboard" row to typed properties: a type, a total, the highest Score and its
 * owning ParseUser.
 */
using System;
using Parse;

/// <summary>
/// Registers this subclass so Parse queries return Leaderboard objects.
/// </summary>
[ParseClassName("Leaderboard")]
public class Leaderboard : ParseObject
{
	public Leaderboard()
	{
	}
	
	[ParseFieldName("type")]
	public int Type
	{
		get{return GetProperty<int>("Type");}
		set{SetProperty<int>(value, "Type");}
	}
	
	[ParseFieldName("score")]
	public int Total
	{
		get{return GetProperty<int>("Total");}
		set{SetProperty<int>(value, "Total");}
	}
	
	[ParseFieldName("highestScore")]
	public Score Score
	{
		get{return GetProperty<Score>("Score");}
		set{SetProperty<Score>(value, "Score");}
	}
	
	[ParseFieldName("user")]
	public ParseUser User
	{
		get{return GetProperty<ParseUser>("User");}
		set{SetProperty<ParseUser>(value, "User");}
	}
}
