/*
 * Plays the game scene through World: Play enters it, and Run feeds one text command (tap, wait,
 * click, back, background, foreground) and returns a text view of the scene that the asserts
 * search. Log gathers what the stubs print, such as AudioSource's "Music:" and "Sound:" lines, and
 * Count tallies such entries. Find fetches live components by object name, so a test can also read
 * the bird's velocity and tilt or tree and ground positions directly. Fly passes the given number
 * of trunks and Die ends the run, and each command builds on the state the previous one left.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game scene, as a user taps and clicks it.
    /// </summary>
    public class GameTests : World
    {
        [Fact]
        public void TapInSafeBandStartsRunATenthOfASecondLater()
        {
            Play();
            Assert.Contains("AdMob: banner", Log.ToString());
            Assert.Contains("Music: GameMusic", Log.ToString());
            // The first tap, at y 0.9, leaves the TapTap hint up 0.3 s later, because that height
            // lies outside the band that starts a run; the tap at y 0.12 is inside it.
            Run("tap 0.5 0.9");
            Assert.Contains("TapTap", Run("wait 0.3"));

            // The run does not start on the tap itself: the hint survives a zero wait and is gone,
            // with the PauseButton shown, only after a further 0.1 s.
            Run("tap 0.5 0.12");
            Assert.Contains("TapTap", Run("wait 0"));
            var view = Run("wait 0.1");
            Assert.DoesNotContain("TapTap", view);
            Assert.Contains("PauseButton", view);
        }

        [Fact]
        public void TapsGiveSameLiftBirdTiltsAndWorldScrolls()
        {
            Play();
            Run("wait 1");
            var ground = Find<Parallax>("Ground").transform;
            // After one second at least one ground piece lies right of x 4, and a cloud clone
            // exists, so both layers fill in as time passes.
            Assert.Contains(Enumerable.Range(0, ground.childCount), i => ground.GetChild(i).position.x > 4f);
            Assert.NotNull(Find<Scrollable>("Cloud(Clone)"));

            var bird = Find<Bird>("Bird");
            Run("tap");
            Run("wait 0.2");
            Run("tap");
            // The lift is read just after a tap. The third tap comes after 0.5 s of falling and
            // must give exactly the same vertical speed, so a tap sets the velocity rather than
            // adding to it.
            float lift = bird.rigidbody2D.velocity.y;
            Assert.True(bird.transform.eulerAngles.z > 0f);
            var tree = Find<Scrollable>("Tree(Clone)").transform;
            float treeX = tree.position.x;
            Run("wait 0.5");
            Assert.True(tree.position.x < treeX);
            Run("tap");
            Assert.Equal(lift, bird.rigidbody2D.velocity.y);
            Run("wait 0.9");
            // The tilt goes positive right after a tap and negative after 0.9 s without one.
            Assert.True(bird.transform.eulerAngles.z < 0f);
        }

        [Fact]
        public void TrunkHolesAndStarsScoreOnceEach()
        {
            Play();
            Fly(2);
            // The extra 0.4 s after two trunks checks that neither trunk nor star is counted a
            // second time: the sounds and the Stars label stay at 2.
            Run("wait 0.4");
            Assert.Equal(2, Count("Sound: TreeCount"));
            Assert.Equal("2", Text("Stars"));
            Assert.Equal(2, Count("Sound: Star"));
        }

        [Fact]
        public void DeathEndsRunOnceAndEndMenuShowsScores()
        {
            Play();
            Run("tap");
            Die();
            // Tree and ground positions are taken right after death and compared 0.6 s later, so
            // scrolling stops when the bird dies.
            var tree = Find<Scrollable>("Tree(Clone)").transform.position;
            var ground = Find<Parallax>("Ground").transform.position;
            var view = Run("wait 0.6");

            // With no stars the end menu goes from StarsNumber straight to StarsHint, and
            // StarsScore is left out.
            Assert.Contains("TrunksScore \"0\"\n      StarsNumber \"0\"\n      StarsHint", view);
            Assert.Contains("TotalScore \"0\"", view);
            Assert.DoesNotContain("StarsScore", view);
            Assert.DoesNotContain("PauseButton", view);
            Assert.Contains("death", view);
            Assert.Equal(1, Count("Sound: Fall"));
            Assert.Equal(1, Count("Sound: GameOver"));
            Assert.Equal(tree, Find<Scrollable>("Tree(Clone)").transform.position);
            Assert.Equal(ground, Find<Parallax>("Ground").transform.position);
        }

        [Fact]
        public void PauseButtonEscapeAndBackgroundPauseAndResumeRestores()
        {
            Play();
            Run("tap");
            Run("wait 0.2");
            var bird = Find<Bird>("Bird").transform;
            // Each of the three ways to pause must freeze both bird and tree for 0.3 s. Foreground
            // is sent on every pass, not only after background, before resume is clicked.
            foreach (var pause in new[] { "click pause", "back", "background" })
            {
                Run(pause);
                var birdAt = bird.position;
                var treeAt = Find<Scrollable>("Tree(Clone)").transform.position;
                var view = Run("wait 0.3");
                Assert.Contains("PauseMenu", view);
                Assert.DoesNotContain("PauseButton", view);
                Assert.Equal(birdAt, bird.position);
                Assert.Equal(treeAt, Find<Scrollable>("Tree(Clone)").transform.position);

                Run("foreground");
                view = Run("click resume");
                Assert.DoesNotContain("PauseMenu", view);
                Assert.Contains("PauseButton", view);
                Assert.NotEqual(birdAt, bird.position);
            }
        }

        [Fact]
        public void RestartOrEscapeAfterEndGoesBackToPregame()
        {
            Play();
            Fly(1);
            Die();
            var view = Run("click restart");
            Assert.Contains("Trunks \"0\"", view);
            Assert.Contains("Stars \"0\"", view);
            Assert.Contains("TapTap", view);
            // Restart puts the bird back at (-1, 0) with no tilt, clears both counters and removes
            // every tree.
            Assert.Contains("Bird at (-1.00, 0.00), tilt 0.0, fly", view);
            Assert.DoesNotContain("Tree at", view);
            Assert.DoesNotContain("EndMenu", view);

            Run("tap");
            Die();
            // Escape after a second death also leads back to the pregame hint.
            Assert.Contains("TapTap", Run("back"));
        }

        [Fact]
        public void EscapeInPregameGoesBackToMainMenu()
        {
            Play();
            var view = Run("back");
            Assert.Contains("PlayButton", view);
            Assert.DoesNotContain("Bird", view);
        }

        [Fact]
        public void FriendsShowInStripOnTreeMarkerAndInHighscoreRows()
        {
            LogIn();
            Play();
            var view = Run("wait 0");
            // Friend 1002 shows total 9 and 1004 shows total 2, while 1005 does not appear in the
            // strip.
            Assert.Contains("Picture file://avatar.png?id=1002\n    Total \"9\"", view);
            Assert.Contains("Picture file://avatar.png?id=1004\n    Total \"2\"", view);
            Assert.DoesNotContain("id=1005", view);

            Fly(1);
            var marker = Find<PlayerMarker>("PlayerMarker");
            // After one trunk the marker carries 1004's picture, the friend with total 2. In
            // RuleTests a score of 4 gives 1003 instead, whose total is 5.
            Assert.Equal("file://avatar.png?id=1004", marker.URL);
            // The marker's two children arrive later, so the check polls with Until.
            Assert.True(Until(() => marker.transform.childCount == 2));
            Die();
            // The player scored 1, below all three friends' totals of 9, 5 and 2, so the player's
            // own row is position 4.
            Assert.True(Until(() => Run("wait 0").Contains("Position \"4\"\n          Avatar file://avatar.png?id=1001\n          Name \"Alex\"")));
            Assert.Contains("Position \"1\"\n          Avatar file://avatar.png?id=1002\n          Name \"Lucia\"\n          Score \"9\"", Run("wait 0"));
        }

        [Fact]
        public void RunWithTrunksBeatingBestIsSavedAndStripUpdates()
        {
            LogIn();
            Play();
            Fly(1);
            Die();
            Assert.True(Until(() => Run("wait 0").Contains("Picture file://avatar.png?id=1001\n    Total \"1\"")));
            Assert.Equal(1, Best("1001"));
        }

        [Fact]
        public void BeatingAFriendOffersPostOnHerWall()
        {
            LogIn();
            Play();
            // Three trunks beat Sara's 2 but not Marco's 5, so she is the friend offered; "her" in
            // the label follows from that.
            Fly(3);
            Die();
            Assert.Contains("BeatPopup\n  Picture file://avatar.png?id=1004\n  Name \"Sara\"\n  PublishLabel \"Publish it in her Facebook Wall\"", Run("wait 0"));
            Assert.DoesNotContain("BeatPopup", Run("click ok"));
            Assert.Contains("FB: post on Sara Lindqvist's wall: \"Alex made you bite the dust in Cute Bird!\" \"I've scored 3 points!!\"", Log.ToString());
        }

        [Fact]
        public void ShareLogsInFirstAndPostsOnOwnWall()
        {
            Play();
            Run("tap");
            Die();
            Run("click share");
            // Sharing before any log-in logs in first and then posts on the player's own wall.
            Assert.True(Until(() => Log.ToString().Contains("FB: post on Alex Moreno's wall: \"I've scored 0 points!!\"")));
            Assert.Contains("FB: logged in as Alex Moreno", Log.ToString());
        }

        [Fact]
        public void InvitePausesAndSendsAppRequestAfterLogIn()
        {
            Play();
            Run("tap");
            Run("wait 0.2");
            // Invite pauses the game straight away; the app request is sent only after the log-in
            // completes.
            Assert.Contains("PauseMenu", Run("click invite"));
            Assert.True(Until(() => Log.ToString().Contains("FB: app request \"Cute Bird\" from Alex Moreno")));
        }

        [Fact]
        public void InterstitialIsRequestedAtFourthStartAndShownTwoSecondsAfterRun()
        {
            Play();
            for (int game = 0; game < 3; game++)
            {
                // Three runs end before the fourth start.
                Run(game > 0 ? "click restart" : "wait 0");
                Run("tap");
                Die();
            }
            Run("wait 2");
            Run("click restart");
            // At the fourth start no interstitial is requested yet, but one is loaded within 0.2 s
            // of the tap.
            Assert.DoesNotContain("Request Interstitial", Log.ToString());
            Run("tap");
            Run("wait 0.2");
            Assert.Contains("AdMob: interstitial loaded", Log.ToString());
            Die();
            Run("wait 1.5");
            Assert.DoesNotContain("interstitial shown", Log.ToString());
            // The ad is still not shown 1.5 s after death but is shown by 2.1 s.
            Run("wait 0.6");
            Assert.Contains("AdMob: interstitial shown", Log.ToString());
        }

        [Fact]
        public void EndMenuArrowsPulseOnlyWhereAMoveStaysInRange()
        {
            Play();
            Run("tap");
            Die();
            var view = Run("wait 0");
            // The end menu pages three items. An arrow is disabled where a move would leave the
            // range 1 to 3 and pulses at opacity 0.4 elsewhere.
            Assert.Contains("item 1 of 3", view);
            Assert.Contains("LeftArrow (disabled)\n  RightArrow (opacity 0.4)\n", view);
            Assert.Contains("item 2 of 3", view = Run("click right"));
            Assert.Contains("LeftArrow (opacity 0.4)\n  RightArrow (opacity 0.4)\n", view);
            Assert.Contains("item 3 of 3", view = Run("click right"));
            Assert.Contains("LeftArrow (opacity 0.4)\n  RightArrow (disabled)\n", view);
            // A click on the disabled right arrow at item 3 is reported and does not move the
            // page.
            Assert.Contains("not enabled", Run("click right"));
            Run("click left");
            Assert.Contains("LeftArrow (disabled)\n  RightArrow (opacity 0.4)\n", Run("click left"));
        }
    }
}
