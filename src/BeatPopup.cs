/*
 * Popup that offers to publish a score against a friend the player beat. Show fills in the
 * picture, the name and the his/her wording, keeps the friend and score, and fades the panel in.
 * OK hides the panel and passes both to SocialManager.ShareScore; Cancel only hides it.
 */
using UnityEngine;

public class BeatPopup : MonoBehaviour
{
    public dfWebSprite Picture;

    public dfLabel Name;

    public dfLabel PublishLabel;

    private dfPanel _panel;

    private Friend _friend;

    private Score _score;

    private void Awake()
    {
        _panel = GetComponent<dfPanel>();
    }

    private void SetupData(Friend friend)
    {
        Picture.URL = friend.PictureUrl;
        Name.Text = friend.FirstName;
        if (friend.Gender == Friend.FriendGender.Male)
        {
            PublishLabel.Text = "Publish it in his Facebook Wall";
        }
        else
        {
            PublishLabel.Text = "Publish it in her Facebook Wall";
        }
    }

    public void Show(Friend friend, Score score)
    {
        SetupData(friend);
        // Opacity starts at 0 so the tween played at the end of Show can fade the panel in.
        _panel.Opacity = 0f;
        _panel.IsVisible = _panel.IsEnabled = true;
        _friend = friend;
        _score = score;
        GetComponent<dfTweenFloat>().Play();
    }

    public void OkPressed()
    {
        _panel.IsVisible = _panel.IsEnabled = false;
        SocialManager.Instance.ShareScore(_score, _friend);
    }

    public void CancelPressed()
    {
        _panel.IsVisible = _panel.IsEnabled = false;
    }
}
