/*
 * Runs the main menu through World's Run commands and checks the text view it returns and the
 * logged output. PlayerPrefs set before Scenes.Start show whether saved options are read at
 * launch. FB_USER picks the account a log-in uses, and null makes the log-in fail.
 */
using System;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main menu, as a user clicks it.
    /// </summary>
    public class MenuTests : World
    {
        [Fact]
        public void LaunchShowsFacebookButtonMenuMusicAndSavedOptions()
        {
            // Only SoundEnabled is saved, as 0. The options then show SoundOff ticked and MusicOff
            // clear.
            PlayerPrefs.SetInt("SoundEnabled", 0);
            PlayerPrefs.Save();
            Scenes.Start();
            Run("wait 0.1");
            var view = Run("click options");

            Assert.Contains("FacebookButton\n", view);
            // Before any log-in the Facebook button is shown.
            Assert.Contains("MusicOff [ ]", view);
            Assert.Contains("SoundOff [x]", view);
            Assert.Contains("FB: install published", Log.ToString());
            Assert.Contains("Music: MenuMusic", Log.ToString());
        }

        [Fact]
        public void LogInShowsOwnAvatarAndBestTotal()
        {
            Environment.SetEnvironmentVariable("FB_USER", "1002");
            LogIn();
            var view = Run("wait 0");

            Assert.Contains("Avatar file://avatar.png?id=1002", view);
            Assert.Contains("BestTotal \"9\"", view);
            Assert.Contains("PlayButton\n", view);
            Assert.DoesNotContain("FacebookButton", view);
        }

        [Fact]
        public void CancelledLogInBringsFacebookButtonBack()
        {
            // With no user the log-in is cancelled: the Facebook button returns, and no score
            // panel appears.
            Environment.SetEnvironmentVariable("FB_USER", null);
            Run("click facebook");
            var view = Run("wait 0.1");

            Assert.Contains("FacebookButton\n", view);
            Assert.Contains("PlayButton\n", view);
            Assert.DoesNotContain("UserScorePanel", view);
        }

        [Fact]
        public void OptionsButtonFadesPanelInAndOut()
        {
            Assert.Contains("OptionsPanel", Run("click options"));
            Assert.DoesNotContain("OptionsPanel", Run("click options"));
        }

        [Fact]
        public void MusicAndSoundBoxesAreSavedAndFollowed()
        {
            Run("click options");
            Run("click music");
            Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled"));
            Assert.Contains("Music stopped: MenuMusic", Log.ToString());
            Run("click music");
            Assert.Equal(1, PlayerPrefs.GetInt("MusicEnabled"));
            // There are two MenuMusic entries: the second comes from turning music back on after
            // it was stopped.
            Assert.Equal(2, Count("Music: MenuMusic"));

            Run("click sound");
            Assert.Equal(0, PlayerPrefs.GetInt("SoundEnabled"));
            Play();
            Run("tap");
            Run("wait 0.2");
            Assert.DoesNotContain("Sound: Tap", Log.ToString());
        }

        [Fact]
        public void PlayLoadsGameAndEscapeQuits()
        {
            Play();
            Assert.Contains("Bird at", Run("wait 0"));

            Scenes.Start();
            Run("back");
            // Escape on the main menu asks the engine to quit through Application.Quit.
            Assert.True(Engine.QuitRequested);
        }
    }
}
