/*
 * Runs the main menu. On start it initializes Facebook through SocialManager, and its callback
 * either offers the Facebook button or logs in to Parse right away. A successful login fetches
 * friends' highscores and shows the player's own avatar and total; a failed one brings the button
 * back. The options panel toggles music and sound, which are stored in PlayerPrefs as MusicEnabled
 * and SoundEnabled, and Play loads the game scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public MusicManager MusicManager;

    public dfButton FacebookButton;

    public dfButton PlayButton;

    public dfCheckbox MusicButton;

    public dfCheckbox SoundButton;

    public dfScrollPanel OptionsPanel;

    public SkeletonAnimation LoadingAnimation;

    public dfPanel UserScorePanel;

    private bool isOptionsPanelVisible;

    private void Awake()
    {
        // This caps the frame rate at 60 for the whole app, including the game scene.
        Application.targetFrameRate = 60;
        // The Facebook button stays visible but disabled and half transparent until the
        // InitFacebook callback decides whether to show it or to log in.
        FacebookButton.IsVisible = true;
        FacebookButton.IsEnabled = false;
        FacebookButton.Opacity = 0.5f;
        LoadingAnimation.renderer.enabled = false;
        isOptionsPanelVisible = false;
        OptionsPanel.Opacity = 0f;
    }

    private void Start()
    {
        SocialManager.Instance.InitFacebook(() =>
                                     {
                                         Debug.Log("Delegateee");
                                         if (!SocialManager.Instance.isFacebookLogged())
                                         {
                                             ShowFacebookButton();
                                         }
                                         else
                                         {
                                             MakeLogin();
                                         }
                                     });
        // The checkboxes are inverted: checked means the setting is off.
        MusicButton.IsChecked = MusicManager.IsMusicActivated() == false;
        SoundButton.IsChecked = AudioManager.IsSoundActivated() == false;
        MusicManager.PlayMenuMusic();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    private void OnLogin(SocialManager.SocialResult result)
    {
        Debug.Log("Login result = " + result);
        // PlayButton is enabled again on both outcomes, after MakeLogin disabled it.
        if (result == SocialManager.SocialResult.Success)
        {
            SocialManager.Instance.GetFacebookFriendsHighscores(OnHighscoresRetrieved, false);
        }
        else
        {
            PlayButton.IsEnabled = true;
            LoadingAnimation.renderer.enabled = false;
            ShowFacebookButton();
        }
        PlayButton.IsEnabled = true;
    }

    private void OnHighscoresRetrieved(bool success, IList<Leaderboard> list)
    {
        // Unity reports a destroyed object as null, so if the animation object has been destroyed,
        // the callback does nothing.
        if (LoadingAnimation != null)
        {
            LoadingAnimation.renderer.enabled = false;
            Debug.Log("Highscores downloaded!");
            if (list != null)
            {
                ShowUserScore(list);
            }
        }
    }

    public void StartGame()
    {
        Application.LoadLevel("GameScene");
    }

    public void MakeLogin()
    {
        HideFacebookButton();
        LoadingAnimation.renderer.enabled = true;
        // Play stays disabled while the login is in progress; OnLogin enables it again.
        PlayButton.IsEnabled = false;
        SocialManager.Instance.LoginParse(OnLogin);
    }

    public void ShowFacebookButton()
    {
        FacebookButton.IsVisible = true;
        FacebookButton.IsEnabled = true;
        FacebookButton.GetComponent<dfTweenFloat>().Play();
    }

    public void HideFacebookButton()
    {
        FacebookButton.IsVisible = false;
    }

    public void FacebookClicked()
    {
        MakeLogin();
    }

    private void ShowUserScore(IList<Leaderboard> scores)
    {
        Leaderboard leaderboard = null;
        // Takes the first entry whose user fbId equals the logged-in player's id.
        foreach (var score in scores)
        {
            if (score.User.Get<string>("fbId").Equals(SocialManager.Instance.GetFacebookId()))
            {
                leaderboard = score;
                break;
            }
        }
        var scoreLabel = UserScorePanel.GetComponentInChildren<dfLabel>();
        var avatar = UserScorePanel.GetComponentInChildren<dfWebSprite>();
        // The avatar comes from the friend lookup for the player's own id, so that lookup must
        // return a Friend. When no entry matched, only the score label is hidden.
        avatar.URL =
            SocialManager.Instance.GetFriendForFacebookId(SocialManager.Instance.GetFacebookId()).PictureUrl;
        UserScorePanel.IsVisible = true;
        if (leaderboard != null)
        {
            scoreLabel.Text = leaderboard.Total.ToString();
            scoreLabel.IsVisible = true;
            return;
        }
        scoreLabel.IsVisible = false;
    }

    public void OptionsButtonClicked()
    {
        dfTweenFloat tween = OptionsPanel.GetComponent<dfTweenFloat>();
        // The flag flips on each click, so the same tween fades the panel in and then out, in
        // turn.
        if (isOptionsPanelVisible)
        {
            tween.StartValue = 1f;
            tween.EndValue = 0f;
            isOptionsPanelVisible = false;
        }
        else
        {
            tween.StartValue = 0f;
            tween.EndValue = 1f;
            isOptionsPanelVisible = true;
        }
        tween.Play();
    }

    public void MusicButtonClicked()
    {
        // Checked stores 0 and stops the menu music; unchecked stores 1 and starts it.
        int value = MusicButton.IsChecked ? 0 : 1;
        PlayerPrefs.SetInt("MusicEnabled", value);
        PlayerPrefs.Save();
        if (value == 0)
        {
            MusicManager.StopMenuMusic();
            return;
        }
        MusicManager.PlayMenuMusic();
    }

    public void SoundButtonClicked()
    {
        int value = SoundButton.IsChecked ? 0 : 1;
        PlayerPrefs.SetInt("SoundEnabled", value);
        // The value is only stored. AudioManager reads the key again before every sound, so no
        // other step is needed.
        PlayerPrefs.Save();
    }
}
