using System;
using Parse;

/// <summary>
/// One finished run. Total is stored as "score", the field the Leaderboard rows and SocialManager's
/// queries compare.
/// </summary>
[ParseClassName("Score")]
public class Score : ParseObject
{
	/// <summary>
	/// Stored as its int; Single is 0, the leaderboard type SocialManager queries.
	/// </summary>
	public enum ScoreType
	{
		Single
	}
	
	/// <summary>
	/// Parse needs a parameterless constructor to create this subclass from query results.
	/// </summary>
	public Score()
	{
	}
	
	[ParseFieldName("type")]
	public ScoreType Type
	{
		get{return (ScoreType)GetProperty<int>("Type");}
		set{SetProperty<int>((int)value, "Type");}
	}
	
	[ParseFieldName("trunks")]
	public int Trunks
	{
		get{return GetProperty<int>("Trunks");}
		set{SetProperty<int>(value, "Trunks");}
	}
	
	[ParseFieldName("stars")]
	public int Stars
	{
		get{return GetProperty<int>("Stars");}
		set{SetProperty<int>(value, "Stars");}
	}
	
	[ParseFieldName("score")]
	public int Total
	{
		get{return GetProperty<int>("Total");}
		set{SetProperty<int>(value, "Total");}
	}
	
	[ParseFieldName("time")]
	public int Time
	{
		get{return GetProperty<int>("Time");}
		set{SetProperty<int>(value, "Time");}
	}
	
	[ParseFieldName("user")]
	public ParseUser User
	{
		get{return GetProperty<ParseUser>("User");}
		set{SetProperty<ParseUser>(value, "User");}
	}
}
