/*
 * Runs a round of play as a state machine. The game stays in Pregame until a tap lands in the safe
 * band and in Playing until the bird dies, can branch to Paused or Ended, and returns to Pregame
 * through RestartGame. Each transition switches the bird, the tree and cloud spawners, the ground
 * parallax, the pause button and the menus together. Bird triggers raise the trunk and star
 * counts, which are copied into TreeSpawner.CurrentScore. When a round ends, the total is saved,
 * may trigger a beat-friend popup, and the game count drives interstitial ads. Friends' highscores
 * fill the score strip and TreeSpawner.Scores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Escape pauses in Playing, returns to the main menu in Pregame and restarts in Ended; Paused
    /// ignores Escape.
    /// </summary>
    private enum States
    {
        Pregame,
        Playing,
        Paused,
        Ended
    }

    public Bird bird;

    public GameObject tapTapObject;

    public CloudSpawner cloudSpawner;

    public TreeSpawner treeSpawner;

    public Parallax[] groundLayers;

    public dfLabel StarsScoreLabel;

    public dfLabel TrunksScoreLabel;

    public dfButton pauseButton;

    public dfPanel PauseMenu;

    public dfScrollPanel FriendsScorePanel;

    public GameObject FriendsScorePrefab;

    public EndMenu EndMenu;

    public BeatPopup BeatPopup;

    public AudioManager AudioManager;

    public MusicManager MusicManager;

    /// <summary>
    /// The viewport band covers x 0–1 and y 0.11–0.83. Taps outside it neither start the game nor
    /// flap the bird.
    /// </summary>
    public static Rect SafeRectInput = new Rect(0f, 0.11f, 1f, 0.72f);

    /// <summary>
    /// The start positions are captured in Start and restored by RestartGame.
    /// </summary>
    private Vector3 _birdStartPosition;

    private Vector3 _trunkScoreStartPosition;

    private Vector3 _starScoreStartPosition;

    /// <summary>
    /// This is true only for a game whose StartGame requested an interstitial; ShowInterstitial
    /// checks it.
    /// </summary>
    private bool _showInterstitial;

    /// <summary>
    /// Holds the lastUpdate of the highscore list that was last drawn; a newer value forces a
    /// redraw.
    /// </summary>
    private long _scoresLastUpdate;

    private float _timePlayed;

    /// <summary>
    /// Raw star count; every 10 stars add 1 point to the total.
    /// </summary>
    private int _starsScore;

    private int _trunksScore;

    private States _state;

    private void OnEnable()
    {
        SocialManager.Instance.OnHighscoresRetrieved += HandleOnHighscoresRetrieved;
    }

    private void OnDisable()
    {
        SocialManager.Instance.OnHighscoresRetrieved -= HandleOnHighscoresRetrieved;
    }

    private void Start()
    {
        _starsScore = 0;
        _trunksScore = 0;
        _state = States.Pregame;
        cloudSpawner.SetEnabled(true);
        _birdStartPosition = bird.transform.position;
        _trunkScoreStartPosition = TrunksScoreLabel.Parent.RelativePosition;
        _starScoreStartPosition = StarsScoreLabel.Parent.RelativePosition;
        // Highscores are requested when the scene starts, and the result arrives through
        // HandleOnHighscoresRetrieved.
        SocialManager.Instance.GetFacebookFriendsHighscores(null, false);
        MusicManager.PlayGameMusic();
        ShowBanner();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background during play pauses the game, so it is not running when the app
        // returns.
        if (pauseStatus && _state == States.Playing)
        {
            PauseGame();
        }
    }

    private void Update()
    {
        UpdateInput();
        if (_state == States.Playing)
        {
            _timePlayed += Time.deltaTime;
        }
        // EndGame moves the state to Ended, so this fires once per death.
        if (bird.isDead() && _state == States.Playing)
        {
            EndGame();
        }
    }

    private void UpdateInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_state == States.Playing)
            {
                PauseGame();
            }
            else if (_state == States.Pregame)
            {
                ShowMainMenu();
            }
            else if (_state == States.Ended)
            {
                RestartGame();
            }
        }
        if (!Input.GetMouseButtonDown(0) && Input.touchCount <= 0)
        {
            return;
        }
        var screenPos = Vector2.zero;
        if (Input.touchCount > 0)
        {
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                screenPos = touch.position;
            }
            else
            {
                return;
            }
        }
        if (_state == States.Pregame)
        {
            Vector3 viewportPos = Camera.main.ScreenToViewportPoint(screenPos);
            if (SafeRectInput.Contains(viewportPos))
            {
                // Invoke looks StartGame up by its name, so renaming the method silently breaks
                // the start.
                Invoke("StartGame", 0.1f);
                return;
            }
        }
    }

    public void StartGame()
    {
        _state = States.Playing;
        _trunksScore = 0;
        _starsScore = 0;
        _timePlayed = 0f;
        tapTapObject.SetActive(false);
        treeSpawner.SetEnabled(true);
        cloudSpawner.SetEnabled(true);
        bird.SetEnabled(true);
        // The first impulse is given straight away so the bird does not drop the moment physics is
        // turned on.
        bird.ImpulseUp();
        ChangePauseButtonStateIfNeeded();
        // The ad is requested at the start so it can load while the round is played;
        // ShowInterstitial runs 2 s after EndGame.
        RequestInterstitial();
    }

    public void PauseGame()
    {
        if (_state == States.Playing)
        {
            _state = States.Paused;
            bird.SetEnabled(false);
            SetParallaxRunning(false);
            treeSpawner.SetEnabled(false);
            cloudSpawner.SetEnabled(false);
            ChangePauseButtonStateIfNeeded();
            PauseMenu.IsVisible = true;
            PauseMenu.IsEnabled = true;
            AudioManager.PlayPause();
        }
    }

    public void ResumeGame()
    {
        if (_state == States.Paused)
        {
            _state = States.Playing;
            bird.SetEnabled(true);
            SetParallaxRunning(true);
            treeSpawner.SetEnabled(true);
            cloudSpawner.SetEnabled(true);
            ChangePauseButtonStateIfNeeded();
            PauseMenu.IsVisible = false;
            PauseMenu.IsEnabled = false;
            AudioManager.PlayButton();
        }
    }

    public void RestartGame()
    {
        AudioManager.PlayButton();
        _timePlayed = 0f;
        _trunksScore = 0;
        _starsScore = 0;
        StarsScoreLabel.Text = "0";
        TrunksScoreLabel.Text = "0";
        TrunksScoreLabel.Parent.RelativePosition = _trunkScoreStartPosition;
        StarsScoreLabel.Parent.RelativePosition = _starScoreStartPosition;
        bird.transform.position = _birdStartPosition;
        // Reset makes the bird kinematic again, so it hangs at its start position until the next
        // StartGame.
        bird.Reset();
        tapTapObject.SetActive(true);
        EndMenu.Hide();
        PauseMenu.IsVisible = PauseMenu.IsEnabled = false;
        treeSpawner.Reset();
        // Parallax resumes as the pregame backdrop, while cloud spawning stays off until
        // StartGame.
        SetParallaxRunning(true);
        _state = States.Pregame;
    }

    public void EndGame()
    {
        _state = States.Ended;
        // This is integer division: 12 trunks and 25 stars give 12 + 25/10 = 14. With a total of
        // 0, nothing is saved and no popup is checked.
        int total = _trunksScore + _starsScore/10;
        if (total > 0)
        {
            var beatenFriend = SocialManager.Instance.GetBeatenFriend(total);
            var score = new Score
            {
                Type = Score.ScoreType.Single,
                Trunks = _trunksScore,
                Stars = _starsScore/10,
                Total = total,
                Time = (int) _timePlayed
            };
            if (beatenFriend != null)
            {
                BeatPopup.Show(beatenFriend, score);
            }
            // SaveOnlineScore also requires at least one trunk, so a total made only of stars is
            // not saved.
            SaveOnlineScore();
        }
        treeSpawner.SetEnabled(false);
        cloudSpawner.SetEnabled(false);
        SetParallaxRunning(false);
        TrunksScoreLabel.Parent.GetComponent<dfTweenVector3>().Play();
        StarsScoreLabel.Parent.GetComponent<dfTweenVector3>().Play();
        ChangePauseButtonStateIfNeeded();
        // EndMenu receives the raw star count and the star bonus separately.
        EndMenu.Show(_trunksScore, _starsScore, _starsScore/10);
        // This is invoked by name with a 0.5 s delay, so PlayGameOver must keep that name.
        AudioManager.Invoke("PlayGameOver", 0.5f);
        // The game is counted after the round so that the next StartGame's RequestInterstitial
        // sees it.
        Const.NUM_GAMES++;
        Invoke("ShowInterstitial", 2f);
    }

    public void InviteFriendsPressed()
    {
        PauseGame();
        AudioManager.PlayButton();
        SocialManager.Instance.InviteFriends();
    }

    public void ShareScorePressed()
    {
        var score = new Score
        {
            Type = Score.ScoreType.Single,
            Trunks = _trunksScore,
            Stars = _starsScore/10,
            Total = _trunksScore + _starsScore/10,
            Time =  (int) _timePlayed
        };
        SocialManager.Instance.ShareScore(score, null);
    }

    private void SaveOnlineScore()
    {
        if (_trunksScore > 0)
        {
            var score = new Score
            {
                Type = Score.ScoreType.Single,
                Trunks = _trunksScore,
                Stars = _starsScore/10,
                Total = _trunksScore + _starsScore/10,
                Time = (int) _timePlayed
            };
            SocialManager.Instance.SaveScore(score);
        }
    }

    private void HandleOnHighscoresRetrieved(bool success, List<Leaderboard> scores, long lastUpdate)
    {
        if (!success || scores.Count <= 0)
        {
            return;
        }
        // Redraws when the strip's child count differs from the list, when the strip is empty, or
        // when the list is newer than the last one drawn. Scores whose fbId has no matching friend
        // get no avatar.
        if (FriendsScorePanel.transform.childCount != scores.Count || FriendsScorePanel.transform.childCount == 0 || lastUpdate > _scoresLastUpdate)
        {
            FriendsScorePanel.RemoveChildren();
            foreach (var score in scores)
            {
                var friend = SocialManager.Instance.GetFriendForFacebookId(score.User.Get<string>("fbId"));
                if (friend != null)
                {
                    var scrollPanelAvatar = FriendsScorePanel.AddPrefab(FriendsScorePrefab);
                    scrollPanelAvatar.GetComponentInChildren<dfWebSprite>().URL = friend.PictureUrl;
                    scrollPanelAvatar.GetComponentInChildren<dfLabel>().Text = score.Total.ToString();
                }
            }
            FriendsScorePanel.PerformLayout();
            // TreeSpawner receives the full list, including the entries skipped in the strip.
            treeSpawner.Scores = scores;
            _scoresLastUpdate = lastUpdate;
        }
    }

    /// <summary>
    /// The pause button is shown only while the state is Playing.
    /// </summary>
    private void ChangePauseButtonStateIfNeeded()
    {
        if (_state == States.Playing)
        {
            pauseButton.IsVisible = pauseButton.IsEnabled = true;
            return;
        }
        if (_state == States.Paused)
        {
            pauseButton.IsVisible = pauseButton.IsEnabled = false;
            return;
        }
        pauseButton.IsVisible = pauseButton.IsEnabled = false;
    }

    public void ShowMainMenu()
    {
        AudioManager.PlayButton();
        Application.LoadLevel("MainMenu");
    }

    private void SetParallaxRunning(bool running)
    {
        foreach (var parallax in groundLayers)
        {
            parallax.SetRunning(running);
        }
    }

    public void IncrementStarsScore()
    {
        _starsScore++;
        StarsScoreLabel.Text = _starsScore.ToString();
        // The spawner's score uses the same formula as the total in EndGame.
        treeSpawner.CurrentScore = _trunksScore + _starsScore/10;
    }

    public void IncrementTrunksScore()
    {
        _trunksScore++;
        TrunksScoreLabel.Text = _trunksScore.ToString();
        treeSpawner.CurrentScore = _trunksScore + _starsScore/10;
    }

    private void ShowBanner()
    {
        AdMob.createBanner(Const.ADMOB_IOS_BANNER_ID, Const.ADMOB_ANDROID_BANNER_ID, AdMobBanner.SmartBanner,
                           AdMobLocation.BottomCenter);
    }

    private void RequestInterstitial()
    {
        _showInterstitial = false;
        // With MIN 3 and PER 5, an ad is requested when 3, 8, 13 … games have ended: for 8, (8 −
        // 3) % 5 == 0, while 4 gives 1.
        if (Const.NUM_GAMES >= Const.MIN_GAMES_FOR_INTERSTITIALS &&
            (Const.NUM_GAMES - Const.MIN_GAMES_FOR_INTERSTITIALS)%Const.GAMES_PER_INTERSTITIAL == 0)
        {
            Debug.Log("Request Interstitial");
            _showInterstitial = true;
            AdMob.requestInterstital(Const.ADMOB_ANDROID_INTERSTITIAL_ID, Const.ADMOB_IOS_INTERSTITIAL_ID);
        }
    }

    private void ShowInterstitial()
    {
        if (_showInterstitial)
        {
            if (AdMob.isInterstitalReady())
            {
                AdMob.displayInterstital();
                return;
            }
            // If the ad was not ready, the count is reset to 3, so the next StartGame requests one
            // again.
            Const.NUM_GAMES = Const.MIN_GAMES_FOR_INTERSTITIALS;
        }
    }
}
