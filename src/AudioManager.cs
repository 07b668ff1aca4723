/*
 * Plays one-shot sound effects through the AudioSource on the same object, and each one first
 * checks the saved SoundEnabled preference. Awake writes a default of 1 when the key is missing.
 * The menu's sound checkbox overwrites that value, and every Play method reads it again, so a
 * change takes effect on the next sound.
 */
using System;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioClip TapBirdSound;

    /// <summary>
    /// One clip is picked at random for each fall, so the array needs at least one clip.
    /// </summary>
    public AudioClip[] FallSound;

    public AudioClip Hitsound;

    public AudioClip StarSound;

    public AudioClip TreeCountSound;

    public AudioClip PauseSound;

    public AudioClip ButtonSound;

    public AudioClip GameOverSound;

    private void Awake()
    {
        if (!PlayerPrefs.HasKey("SoundEnabled"))
        {
            PlayerPrefs.SetInt("SoundEnabled", 1);
            PlayerPrefs.Save();
        }
    }

    public void PlayTapBird()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(TapBirdSound, 1f);
        }
    }

    public void PlayFall()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(FallSound[UnityEngine.Random.Range(0, FallSound.Length)], 1f);
        }
    }

    public void PlayStar()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(StarSound, 1f);
        }
    }

    public void PlayHit()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(Hitsound, 0.4f);
        }
    }

    public void PlayTreeCount()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(TreeCountSound, 1f);
        }
    }

    public void PlayPause()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(PauseSound, 1f);
        }
    }

    public void PlayButton()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(ButtonSound, 1f);
        }
    }

    public void PlayGameOver()
    {
        if (IsSoundActivated())
        {
            audio.PlayOneShot(GameOverSound, 0.3f);
        }
    }

    /// <summary>
    /// It is static so the menu can read it without an instance. GetInt returns 0 for a missing
    /// key, so sound counts as off until the key has been written.
    /// </summary>
    public static bool IsSoundActivated()
    {
        return PlayerPrefs.GetInt("SoundEnabled") == 1;
    }
}
