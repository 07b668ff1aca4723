using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using Facebook;
using SimpleJSON;

/// <summary>
/// A single object kept across scenes that handles Facebook and Parse login, sharing, invites and a
/// cached friends leaderboard. Callers get results through callbacks queued with
/// Loom.QueueOnMainThread.
/// </summary>
public class SocialManager : MonoBehaviour {
	
	public enum SocialResult
	{
		Success,
		CancelledByUser,
		Error
	}
	
	public delegate void HighscoresRetrievedAction(bool success, List<Leaderboard> scores, long lastUpdate);
	public event HighscoresRetrievedAction OnHighscoresRetrieved;
	
	private static SocialManager _instance;
	private static object _lock = new object();
	
	private Friend _currentUser;
	private Dictionary<string, Friend> _allFbFriends;
	private List<Leaderboard> _friendScores;
	private long _friendScoresLastUpdate;
	private Leaderboard _userBestScore;
	private bool _fbInitialized;
	private bool _retrievingHighscores;
	
	/// <summary>
	/// Unity creates this component through AddComponent in Instance, not through this constructor.
	/// </summary>
	private SocialManager() 
	{
		_fbInitialized = false;
		_allFbFriends = new Dictionary<string, Friend>();
	}
	
	/// <summary>
	/// Creates the container on first use and keeps it across scene loads. Awake does nothing, so a
	/// copy placed in a scene never becomes _instance.
	/// </summary>
	public static SocialManager Instance
	{
		get
		{
			lock (_lock)
			{
				if (_instance == null) 
				{
					GameObject container = new GameObject();
					container.name = typeof(SocialManager).ToString();
					
					_instance = container.AddComponent<SocialManager>();
					
					DontDestroyOnLoad(container);
				}
				
				return _instance;
			}
		}
	}
	
	void Awake()
	{
	}
	
	public void InitFacebook(Action onInitialized)
	{
		if(!_fbInitialized)
		{
			FB.Init(delegate() {
				Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
				_fbInitialized = true;
				FB.PublishInstall();
				
				Loom.QueueOnMainThread(() =>
	            {
					onInitialized();
				});
			});
		}
		else
		{
			Loom.QueueOnMainThread(() =>
            {
				onInitialized();
			});
		}
	}
	
	public bool isFacebookLogged()
	{
		return FB.IsLoggedIn;
	}
	
	public string GetFacebookId()
	{
		return FB.UserId;
	}
	
	private void LoginFacebook(Action<SocialResult> onCompletion)
	{
		Debug.Log("Trying to login on Facebook");
		// Requests the email and publish_actions permissions. An error takes precedence; no error
		// while still logged out is treated as a user cancel.
		FB.Login("email,publish_actions", delegate(FBResult result)
		{
			if(result.Error != null)
			{
				Debug.Log("FB login error:\n" + result.Error);
				// Facebook login error
				Loom.QueueOnMainThread(() =>
	            {
					onCompletion(SocialResult.Error);
				});
			}
			else if(!FB.IsLoggedIn)
			{
				Debug.Log("FB login canceled:\n" + result.Error);
				// Login cancelled by user
				Loom.QueueOnMainThread(() =>
	            {
					onCompletion(SocialResult.CancelledByUser);
				});
			}
			else
			{
				Debug.Log("FB logged: " + FB.UserId);
				// Login OK
				Loom.QueueOnMainThread(() =>
	            {
					onCompletion(SocialResult.Success);
				});
			}
		});
	}
	
	/// <summary>
	/// When logged out, runs the full Facebook and Parse login first. If that fails, the invite is
	/// dropped without notice.
	/// </summary>
	public void InviteFriends()
	{
		if(FB.IsLoggedIn)
		{
			SendInvite();
		}
		else
		{
			// Try to login on Facebook (with no actions) and then try again
			LoginParse((result) => {
				if(result == SocialResult.Success)
				{
					SendInvite();
				}
				else
				{
					// Error or Not logged: return
				}
			});
		}
	}
	
	private void SendInvite()
	{
		FB.AppRequest(
			"Check out this awesome app",
			null,
            string.Empty,
            null,
            null,
            string.Empty,
            "Cute Bird",
		    delegate(FBResult result)
            {
			    if(result.Error == null)
			    {
				    Debug.Log("Request shared correctly!");
			    }
			    else
			    {
				    Debug.Log("Error sharing request, error = " + result.Error);
			    }
		    }
		);
	}
	
	/// <summary>
	/// With no friend the score goes to the user's own feed, otherwise to that friend's feed. If
	/// the login fallback fails, nothing is posted.
	/// </summary>
	public void ShareScore(Score score, Friend friend = null)
	{
		if(FB.IsLoggedIn)
		{
			if(friend == null)
			{
				SendFeedScore(score);
			}
			else
			{
				SendFeedScoreTo(score, friend.Id);
			}
		}
		else
		{
			// Try to login on Facebook (with no actions) and then try again
			LoginParse((result) => {
				if(result == SocialResult.Success)
				{
					if(friend == null)
					{
						SendFeedScore(score);
					}
					else
					{
						SendFeedScoreTo(score, friend.Id);
					}
				}
				else
				{
					// Error or Not logged: return
				}
			});
		}
	}
	
	private void SendFeedScore(Score score)
	{
		FB.Feed(
			toId: null,
			link: "https://www.facebook.com/appcenter/YOUR_FACEBOOK_APP_ID",
			linkName: String.Format("I've scored {0} points!!", score.Total),
		    linkCaption:"Download and play Cute Bird free!",
			linkDescription: "Can you beat my highscore?",
			picture: "http://studio.example/media/cutebird_fb.jpg",
			mediaSource: string.Empty,
			actionName: String.Empty,
			actionLink: String.Empty,
			reference: "ShareScore",
			properties: null,
			callback: delegate (FBResult result) {
				Debug.Log("Score shared correctly!");	
		    }
		);
	}
	
	/// <summary>
	/// Reads _currentUser.FirstName, which only RetrieveCurrentUser sets, so a friends highscore
	/// retrieval must have run first.
	/// </summary>
	private void SendFeedScoreTo(Score score, string fbId)
	{
		FB.Feed(
			toId: fbId,
			link: "https://www.facebook.com/appcenter/YOUR_FACEBOOK_APP_ID",
			linkCaption: "Download and play Cute Bird free",
			linkName: string.Format("{0} made you bite the dust in Cute Bird!", _currentUser.FirstName),
			linkDescription: String.Format("I've scored {0} points!!", score.Total),
			picture: "http://studio.example/media/cutebird_fb.jpg",
			actionName: String.Empty,
			actionLink: String.Empty,
			reference: "ShareScore",
			mediaSource: string.Empty,
			properties: null,
			callback: delegate (FBResult result) {
				Debug.Log("Score shared correctly!");	
		    }
		);
	}
	
	/// <summary>
	/// Order of checks: an existing Parse user succeeds at once; otherwise Facebook login runs if
	/// needed, then Parse login with the Facebook token.
	/// </summary>
	public void LoginParse(Action<SocialResult> onCompletion)
	{
		// Facebook login completed
		Action<SocialResult> onFacebookLoggedIn = delegate(SocialResult result) {
			if(result == SocialResult.Success)
			{
				Debug.Log("Trying to login on Parse");
				
				var t = ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken, DateTime.Now);
				
				// The continuation runs on the task's thread, so each result is passed back
				// through Loom.
				t.ContinueWith(task => {
					if (task.IsFaulted) 
					{
						PrintParseException(task.Exception);
						
						// Login error
						Loom.QueueOnMainThread(() =>
			            {
							onCompletion(SocialResult.Error);
						});
					} 
					else if (task.IsCompleted) 
					{
						Debug.Log("Parse login completed!");

						// The Facebook id is stored on the Parse user so that friends' scores can
						// be matched by fbId.
						UpdateFacebookIdToParseUser(ParseUser.CurrentUser, GetFacebookId());					
						
						// Login OK
						Loom.QueueOnMainThread(() =>
			            {
							onCompletion(SocialResult.Success);
						});
					}
					else
					{
						Debug.Log("Error loggin on Parse");
						
						// Login cancelled
						Loom.QueueOnMainThread(() =>
			            {
							onCompletion(SocialResult.Error);
						});
					}
				});
			}
			else
			{
				Debug.Log("Impossible to log on Parse without a valid Facebook login");
				
				Loom.QueueOnMainThread(() =>
	            {
					onCompletion(result);
				});
			}
		};
		
		if(ParseUser.CurrentUser != null)
		{
			Debug.Log("Parse already logged: " + ParseUser.CurrentUser.Username);
			// Unlike the other paths, this one calls onCompletion directly instead of queuing it.
			onCompletion(SocialResult.Success);
		}
		else
		{
			if(!FB.IsLoggedIn)
			{
				Debug.Log("Trying to login on Facebook again");
				// Try to login on Facebook and then on Parse
				LoginFacebook(onFacebookLoggedIn);
			}
			else
			{
				Debug.Log("Loggin on Parse");
				// Already logged on Facebook: login on Parse
				onFacebookLoggedIn(SocialResult.Success);
			}
		}
	}
	
	private void UpdateFacebookIdToParseUser(ParseUser user, string facebookId)
	{
		if(user != null)
		{
			// Add (if necessary) the FacebookId to the user, this is used to match the relations with parse
			if(!user.ContainsKey("fbId") || !user["fbId"].Equals(facebookId))
			{
				user["fbId"] = facebookId;
				user.SaveAsync();
			}
		}
	}
	
	private void PrintParseException(AggregateException exception)
	{
		foreach(var e in exception.InnerExceptions)
		{
			Debug.Log(e);
			ParseException err = e as ParseException;
			if(err != null)
			{
				Debug.Log("Error message " + err.Message);
				Debug.Log("Error code: " + err.Code);
			}
		}
	}
	
	/// <summary>
	/// Returns the friend with the highest cached score strictly below score, or null. E.g. friends
	/// at 120, 90 and 80 with score 100 return the friend at 90; a tie is not beaten. Nothing is
	/// returned if the user's own cached best is higher.
	/// </summary>
	public Friend GetBeatenFriend(int score)
	{
		// We have to check that user hasn't got the bestscore (Facebook friends scores are cached and obsolete, if the user retrieves
		// highscores and update his score, friends score are not updated until next highscores retrieveing)
		if(_friendScores != null 
		   && (_userBestScore == null || _userBestScore.Total <= score))	
		{
			// Find the first friend with a score lower than user score, skipping all the user's own scores
			var scores = _friendScores.Where( l => l.Total < score && l.User.Get<string>("fbId") != GetFacebookId()).OrderByDescending( l =>l.Total);
			
			if(scores.Count() > 0)
			{
				// Return friend highest favorite score lower than user score
				Leaderboard beatenScore = scores.First();
				return _allFbFriends[beatenScore.User.Get<string>("fbId")];
			}
		}
		
		// User score is the best or there is no friend with a low score
		return null;
	}
	
	public void SaveScore(Score score)
	{		
		// Uploads only when logged into Parse and beating the cached best. With no cached best,
		// every score is uploaded. The save is not awaited.
		if(ParseUser.CurrentUser != null && (_userBestScore == null || score.Total > _userBestScore.Total))
		{
			Debug.Log("Saving Online Score....");
			score.User = ParseUser.CurrentUser;
			score.SaveAsync();
			
			// Update cached highscores if needed
			UpdateScore(score);
		}
	}
	
	private void UpdateScore(Score score)
	{
		// Does nothing until friend scores have been loaded. An existing entry is patched in
		// place; with no entry, everything is downloaded again.
		if(_friendScores != null && (_userBestScore == null || score.Total > _userBestScore.Total))
		{
			// Update cached user bestscore
			if(_userBestScore != null)
			{
				_userBestScore.Score = score;
				_userBestScore.Total = score.Total;
				// Time.time is seconds since the game started, truncated (12.7 becomes 12), not a
				// wall-clock time.
				_friendScoresLastUpdate = (long)Time.time;

				if(OnHighscoresRetrieved != null)
					OnHighscoresRetrieved(true, _friendScores, _friendScoresLastUpdate);
			}
			else
			{
				// No user, no score, retrieve again from Facebook and Parse
				GetFacebookFriendsHighscores(forceRedownload: true);
			}
		}
	}

	private Leaderboard SearchUserBestScore()
	{
		if(_friendScores != null)
		{
			foreach(Leaderboard l in _friendScores)
			{
				// The list is sorted by descending score, so the first entry with the user's fbId
				// is the user's best.
				if(l.User.Get<string>("fbId") == GetFacebookId())
				{
					return l;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// A call made while a retrieval is running returns without calling onCompletion or the event.
	/// Every exit of the retrieval chain must clear _retrievingHighscores.
	/// </summary>
	public void GetFacebookFriendsHighscores(Action<bool, List<Leaderboard>> onCompletion = null, bool forceRedownload = false)
	{
		// Check that there isn't a retrieving highscore action running in another thread
		if(_retrievingHighscores)
		{
			Debug.Log("Cancelling retrieveing of highscores because it's already running");
			return;
		}	
		
		if(!FB.IsLoggedIn)
		{
			Loom.QueueOnMainThread(() => 
	        {
				if(onCompletion != null)
					onCompletion(false, null);
				
				if(OnHighscoresRetrieved != null)
					OnHighscoresRetrieved(false, null, 0);
			});
		}
		else
		{
			// Set lock to avoid multiple retrieving
			_retrievingHighscores = true;
			
			// If no cached data, retrieve from Facebook and Parse
			if(_friendScores == null || forceRedownload)
			{
				RetrieveFacebookFriends(onCompletion);
			}
			else
			{
				// The cache path finishes at once, so the flag is cleared before the callback is
				// queued.
				_retrievingHighscores = false;
				
				Loom.QueueOnMainThread(() => 
				{
					// Return cached data
					if(onCompletion != null)
						onCompletion(true, _friendScores);
					
					if(OnHighscoresRetrieved != null)
						OnHighscoresRetrieved(true, _friendScores, _friendScoresLastUpdate);
				});
			}
		}
	}
	
	private void RetrieveCurrentUser(Action<bool, Friend> onCompletion)
	{
		Debug.Log("Trying to retrieve Facebook me info");
		
		// Me info is present, return it
		if(_currentUser != null)
		{
			onCompletion(true, _currentUser);
			return;
		}
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		// Captured by the closure and read later inside the queued callback.
		bool success = true;
		
		// Get user info
		FB.API("/me?fields=id,name,first_name,gender,picture.type(square)", HttpMethod.GET, delegate(FBResult result)
	    {
			if(result.Error == null && result.Text != null)
			{
				Debug.Log("Me info retrieved correctly!");
			
				// Parse user info and store locally
				JSONNode response = JSON.Parse(result.Text);
				
				// Cached, so later calls return it without a request. The user is created with its
				// installed flag set to true.
				_currentUser = new Friend(response["id"], response["name"], response["first_name"], response["gender"], response["picture"]["data"]["url"], true);
			}
			else
			{
				Debug.Log("Error retrieving Facebook friends, error = " + result.Error);
				
				// Return error
				success = false;
			}
			
	         // Run on main thread
			Loom.QueueOnMainThread(() =>
            {
				if(onCompletion != null)
					onCompletion(success, _currentUser);
			});
		}, parameters);
	}
	
	// Download updated list of friends, put into a cache, retrieve scores from Parse and execute callback
	private void RetrieveFacebookFriends(Action<bool, List<Leaderboard>> onCompletion)
	{
		Debug.Log("Trying to retrieve Facebook friend list");
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		// Retrieve friends with their app installation state
		FB.API("/me/friends?fields=id,name,first_name,gender,picture.type(square),installed", HttpMethod.GET, delegate(FBResult result)
	    {
			if(result.Error == null && result.Text != null)
			{
				Debug.Log("Friends retrieved correctly!");
			
				// Retrieve friends and store locally
				JSONNode response = JSON.Parse(result.Text);
				JSONArray friendList = (JSONArray)response["data"];
				
				// Store into a dictionary for easy access
				_allFbFriends.Clear();
				foreach(JSONNode jsonFriend in friendList)
				{
					_allFbFriends.Add(jsonFriend["id"], new Friend(jsonFriend["id"], jsonFriend["name"], jsonFriend["first_name"], jsonFriend["gender"], jsonFriend["picture"]["data"]["url"], jsonFriend["installed"] != null));
				}
				
				// Get also current user info and download user highscores
				RetrieveCurrentUser((success, myself) => {
					// Include current user to list once it has been downloaded
					if(_currentUser != null)
					{
						_allFbFriends.Add(_currentUser.Id, _currentUser);
					}
					
					// Retrieve their highscores
					RetrieveParseFriendsHighscores(onCompletion);
				});
			}
			else
			{
				Debug.Log("Error retrieving Facebook friends, error = " + result.Error);
				
				// Unlock retrieving thread
				_retrievingHighscores = false;
				
				// Error retrieving friendlist, return nothing
				Loom.QueueOnMainThread(() =>
	            {
					if(onCompletion != null)
						onCompletion(false, null);
					
					if(OnHighscoresRetrieved != null)
						OnHighscoresRetrieved(false, null, 0);
				});
			}
		}, parameters);
	}
	
	private void RetrieveParseFriendsHighscores(Action<bool, List<Leaderboard>> onCompletion)
	{
		// Retrieve locally stored friends
		List<string> friendIds = GetFacebookIdsFromFriends(_allFbFriends.Values);
		
		// Add me if I'm logged
		if(FB.IsLoggedIn)
		{
			// Adds the user's own id so their scores come back even if _currentUser could not be
			// fetched.
			friendIds.Add(GetFacebookId());
		}
		
		// Queries all users on parse that are friends
		ParseQuery<ParseUser> innerQuery = ParseUser.Query.WhereContainedIn("fbId", friendIds);
		
		// Queries scores from users
		ParseQuery<Leaderboard> query = new ParseQuery<Leaderboard>()
															.WhereEqualTo("type", 0)
															.WhereMatchesQuery("user", innerQuery)
															.OrderByDescending("score")
															.Limit(50);
		
		// Include fetches each row's user object so that SearchUserBestScore and GetBeatenFriend
		// can read fbId.
		query.Include("user")
			 .FindAsync().ContinueWith(t => {
				if (t.IsFaulted) 
				{
					PrintParseException(t.Exception);
					
					// Unlock retrieving thread
					_retrievingHighscores = false;
					
					Loom.QueueOnMainThread(() =>
	           		{
						if(onCompletion != null)
							onCompletion(false, null);
						
						if(OnHighscoresRetrieved != null)
							OnHighscoresRetrieved(false, null, 0);
					});
				} 
				else if (t.IsCompleted) 
				{
					Debug.Log("Friends highscore retrieved correctly");
					
					// Return data
					Loom.QueueOnMainThread(() =>
	            	{
						// The cache is replaced here, on the main thread that reads it.
						// Reset first so a best score from the previous download is never kept.
						_userBestScore = null;
						
						// Return results
						_friendScores = new List<Leaderboard>();
						foreach(Leaderboard l in t.Result)
						{
							_friendScores.Add(l);
						}
						
						_userBestScore = SearchUserBestScore();
						
						// Unlock retrieving thread
						_retrievingHighscores = false;
						
						// Time.time is read inside the queued block rather than on the task
						// thread.
						_friendScoresLastUpdate = (long)Time.time;
						
						if(onCompletion != null)
							onCompletion(true, _friendScores);
						
						if(OnHighscoresRetrieved != null)
							OnHighscoresRetrieved(true, _friendScores, _friendScoresLastUpdate);
					});
				}
			});
	}
	
	/// <summary>
	/// Keeps only entries with HasInstalledApp, which includes the current user's own entry.
	/// </summary>
	private List<string> GetFacebookIdsFromFriends(IEnumerable friendsList)
	{
		// Filter friends by only the one using the app and convert to list
		IEnumerable<Friend> usersFriends = friendsList.Cast<Friend>()
														.Where(friend => friend.HasInstalledApp);
		
		List<string> friendIds = new List<string>();
		foreach(Friend friend in usersFriends)
		{
			friendIds.Add(friend.Id);
		}
		
		return friendIds;
	}
	
	/// <summary>
	/// Returns null instead of throwing for an unknown id.
	/// </summary>
	public Friend GetFriendForFacebookId(string facebookId)
	{
		if(_allFbFriends.ContainsKey(facebookId))
			return _allFbFriends[facebookId];
		
		return null;
	}
}
