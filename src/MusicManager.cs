/*
 * Plays looping game or menu music on the attached audio source when the MusicEnabled preference,
 * which defaults to on, allows it; either stop method stops whatever clip is playing.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour 
{
	public AudioClip GameMusic;
	public AudioClip MenuMusic;
	
	private void Awake () 
	{
		if (!PlayerPrefs.HasKey("MusicEnabled"))
		{
			PlayerPrefs.SetInt("MusicEnabled", 1);
			PlayerPrefs.Save();
		}
	}

	public void PlayGameMusic()
	{
		if (IsMusicActivated())
		{
	    	audio.clip = GameMusic;
	    	audio.loop = true;
			audio.Play();
		}
	}

	public void StopGameMusic()
	{
		if (audio.isPlaying)
		{
			audio.Stop();
		}
	}

	public void PlayMenuMusic()
	{
		if (IsMusicActivated())
		{
	    	audio.clip = MenuMusic;
	    	audio.loop = true;
			audio.Play();
		}
	}

	public void StopMenuMusic()
	{
		if (audio.isPlaying)
		{
			audio.Stop();
		}
	}

	public static bool IsMusicActivated()
	{
		// Any stored value other than 1 counts as muted.
		return PlayerPrefs.GetInt("MusicEnabled") == 1;
	}
}
