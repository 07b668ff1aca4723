/*
 * Runs the end-of-game panel. Show fills the trunk, star and total labels, fades the panel in,
 * resets the cover flow to its first page, and asks SocialManager for friends' highscores until
 * one load succeeds. The arrow buttons step through the cover flow, and its index-change event
 * turns the arrows on and off and makes them pulse. Highscore results arrive through an event that
 * is subscribed only while the component is enabled, and each result rebuilds the ranked list.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndMenu : MonoBehaviour
{
    public dfLabel TrunksScore;

    public dfLabel StarsNumber;

    public dfLabel StarsScore;

    public dfLabel TotalScore;

    public dfLabel StarsHint;

    public dfTweenVector3 InTween;

    public dfCoverflow CoverFlow;

    public dfButton LeftArrow;

    public dfButton RightArrow;

    public dfScrollPanel HighscoresPanel;

    public GameObject RowHighscorePrefab;

    private dfPanel _panel;

    /// <summary>
    /// Only a successful highscore callback sets this, and once set it stops Show from requesting
    /// the list again.
    /// </summary>
    private bool _highscoresLoaded;

    private void Awake()
    {
        _panel = GetComponent<dfPanel>();
        _highscoresLoaded = false;
        CoverFlow.SelectedIndexChanged += HandleSelectedIndexChanged;
    }

    private void OnEnable()
    {
        SocialManager.Instance.OnHighscoresRetrieved += HandleOnHighscoresRetrieved;
    }

    private void OnDisable()
    {
        SocialManager.Instance.OnHighscoresRetrieved -= HandleOnHighscoresRetrieved;
    }

    public void Show(int trunksScore, int starsNumber, int starsScore)
    {
        TrunksScore.Text = trunksScore.ToString();
        StarsNumber.Text = starsNumber.ToString();
        // starsScore is the star bonus (stars / 10 from GameManager). When it is 0, the hint label
        // is shown instead of the "+N" label.
        if (starsScore > 0)
        {
            StarsScore.Text = "+" + starsScore.ToString();
            StarsScore.IsVisible = true;
            StarsHint.IsVisible = false;
        }
        else
        {
            StarsScore.IsVisible = false;
            StarsHint.IsVisible = true;
        }
        // For example, 12 trunks and 25 stars give a bonus of 2 and a total of 14.
        TotalScore.Text = (trunksScore + starsScore).ToString();
        _panel.IsVisible = true;
        _panel.IsEnabled = true;
        InTween.Play();
        CoverFlow.selectedIndex = 0;
        if (!_highscoresLoaded)
        {
            SocialManager.Instance.GetFacebookFriendsHighscores(null, false);
        }
    }

    public void Hide()
    {
        _panel.IsVisible = _panel.IsEnabled = false;
    }

    public void LeftArrowClicked()
    {
        CoverFlow.selectedIndex--;
    }

    public void RightArrowClicked()
    {
        CoverFlow.selectedIndex++;
    }

    private void HandleSelectedIndexChanged(object sender, int value)
    {
        // With 3 pages, index 0 disables the left arrow and index 2 disables the right one. A
        // disabled arrow stops its pulsing tween and is set back to full opacity.
        LeftArrow.IsEnabled = value > 0;
        RightArrow.IsEnabled = value < CoverFlow.Count - 1;
        if (LeftArrow.IsEnabled)
        {
            LeftArrow.GetComponent<dfTweenFloat>().Play();
        }
        else
        {
            LeftArrow.GetComponent<dfTweenFloat>().Stop();
            LeftArrow.Opacity = 1f;
        }
        if (RightArrow.IsEnabled)
        {
            RightArrow.GetComponent<dfTweenFloat>().Play();
            return;
        }
        RightArrow.GetComponent<dfTweenFloat>().Stop();
        RightArrow.Opacity = 1f;
    }

    private void HandleOnHighscoresRetrieved(bool success, List<Leaderboard> list, long lastUpdate)
    {
        if (!success)
        {
            return;
        }
        _highscoresLoaded = true;
        HighscoresPanel.RemoveChildren();
        // Rank is the list position plus one, so rows appear in the order SocialManager delivers
        // them. Each row's rotation is cleared after it is added.
        for (int i = 0; i < list.Count; i++)
        {
            var rowScore = HighscoresPanel.AddPrefab(RowHighscorePrefab).GetComponent<RowScore>();
            var friend = SocialManager.Instance.GetFriendForFacebookId(list[i].User.Get<string>("fbId"));
            rowScore.PositionLabel.Text = (i + 1).ToString();
            rowScore.NameLabel.Text = friend.FirstName;
            rowScore.ScoreLabel.Text = list[i].Total.ToString();
            rowScore.RemoteAvatar.URL = friend.PictureUrl;
            rowScore.transform.eulerAngles = Vector3.zero;
        }
        HighscoresPanel.PerformLayout();
    }
}
