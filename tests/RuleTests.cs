/*
 * Calls the game's services and components directly to pin down rules: friend lists ordered best
 * first, which friend a score beats, when a score is saved, tree spawning, star scoring,
 * interstitial counting, crash animations and strip rebuilds. Friends 1002, 1003 and 1004 have
 * totals 9, 5 and 2. The logged-in user is 1001 unless FB_USER names another. Best and Scores read
 * what was stored for a user, and Until polls a condition while the game runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The rules the jobs rest on: the social chain, the spawner, scores, ads, crashes and the strip.
    /// </summary>
    public class RuleTests : World
    {
        [Fact]
        public void LogInLinksParseUserAndFetchesInstalledFriendsBestFirst()
        {
            LogIn();
            // Logging in links exactly one Parse user to Facebook id 1001.
            Assert.Single(ParseUser.Query.WhereEqualTo("fbId", "1001").FindAsync().Result);
            List<Leaderboard> scores = null;
            SocialManager.Instance.GetFacebookFriendsHighscores((success, list) => scores = list);
            Assert.True(Until(() => scores != null));
            Assert.Equal(new[] { "1002", "1003", "1004" }, scores.Select(s => s.User.Get<string>("fbId")));
            Assert.Equal(new[] { 9, 5, 2 }, scores.Select(s => s.Total));
        }

        [Fact]
        public void BeatenFriendIsHighestStrictlyBelowUnlessOwnBestIsHigher()
        {
            LogIn();
            var social = SocialManager.Instance;
            // 6 gives Marco (5, the highest total below 6). 5 gives Sara (2), since Marco's 5 is
            // not strictly below 5. 2 gives null, since no friend is below 2.
            Assert.Equal("Marco", social.GetBeatenFriend(6).FirstName);
            Assert.Equal("Sara", social.GetBeatenFriend(5).FirstName);
            Assert.Null(social.GetBeatenFriend(2));

            Play();
            Find<BeatPopup>("BeatPopup").Show(social.GetBeatenFriend(6), new Score { Total = 6 });
            Assert.Contains("Publish it in his Facebook Wall", Run("wait 0"));
            Assert.DoesNotContain("BeatPopup", Run("click cancel"));
            Assert.DoesNotContain("FB: post", Log.ToString());

            // Now logged in as 1002, whose best is 9. A score of 8 beats nobody, even though
            // Marco's 5 is below it, while 10 beats Marco.
            Environment.SetEnvironmentVariable("FB_USER", "1002");
            Host.Scenes.Start();
            Run("wait 0.1");
            LogIn();
            new Leaderboard { Type = 0, Total = 8, User = ParseUser.CurrentUser }.SaveAsync();
            bool downloaded = false;
            SocialManager.Instance.GetFacebookFriendsHighscores((success, list) => downloaded = success, forceRedownload: true);
            Assert.True(Until(() => downloaded));
            Assert.Null(SocialManager.Instance.GetBeatenFriend(8));
            Assert.Equal("Marco", SocialManager.Instance.GetBeatenFriend(10).FirstName);
        }

        [Fact]
        public void ScoreIsSavedAndCachedOnlyWhenBeatingTheBest()
        {
            LogIn();
            var social = SocialManager.Instance;
            bool downloaded = false;
            social.OnHighscoresRetrieved += (success, list, lastUpdate) => downloaded = success;
            // The first save of 4 triggers a fresh highscore download. After it, 3 beats nobody
            // because the player's own best of 4 is higher.
            social.SaveScore(new Score { Type = Score.ScoreType.Single, Total = 4 });
            Assert.True(Until(() => downloaded));
            Assert.Null(social.GetBeatenFriend(3));
            // 3 is below the best of 4, so no new row is stored; 6 is above it, so a second row is
            // stored and 6 becomes the best.
            social.SaveScore(new Score { Type = Score.ScoreType.Single, Total = 3 });
            Assert.Equal(1, Scores("1001"));
            social.SaveScore(new Score { Type = Score.ScoreType.Single, Total = 6 });
            Assert.Equal(2, Scores("1001"));
            Assert.Equal(6, Best("1001"));
            // 5 now beats nobody, since the player's own best of 6 is above it.
            Assert.Null(social.GetBeatenFriend(5));
        }

        [Fact]
        public void TreeSpawnerSpawnsOnTimeMarksFriendsStopsAndResets()
        {
            LogIn();
            Play();
            var spawner = Find<TreeSpawner>("TreeSpawner");
            // With a score of 4 the first tree's marker shows 1003, whose total is 5.
            spawner.CurrentScore = 4;
            spawner.SetEnabled(true);
            Run("wait 0");
            Assert.Equal("file://avatar.png?id=1003", Find<PlayerMarker>("PlayerMarker").URL);
            Assert.Single(Trees());
            // A second tree appears between 1.9 and 2.1 s. Only one marker exists even with two
            // trees.
            Run("wait 1.9");
            Assert.Single(Trees());
            Run("wait 0.2");
            Assert.Equal(2, Trees().Length);
            Assert.Single(Object.FindObjectsOfType<PlayerMarker>());

            // While disabled, trees neither move nor spawn over 2.1 s; re-enabling moves them
            // again on the next frame.
            spawner.SetEnabled(false);
            var at = Trees()[0].position;
            Run("wait 2.1");
            Assert.Equal(at, Trees()[0].position);
            Assert.Equal(2, Trees().Length);
            spawner.SetEnabled(true);
            Run("wait 0");
            Assert.NotEqual(at, Trees()[0].position);

            // Reset leaves a single tree after one frame and no marker after the next.
            spawner.Reset();
            Run("wait 0");
            Assert.Single(Trees());
            Run("wait 0");
            Assert.Empty(Object.FindObjectsOfType<PlayerMarker>());
        }

        [Fact]
        public void StarsCountATenthAndAStarsOnlyRunIsNotSaved()
        {
            LogIn();
            Play();
            var game = Find<GameManager>("GameManager");
            Run("tap");
            Run("wait 0.15");
            // Fifteen stars with no trunks: no score is stored for the run.
            Enumerable.Range(0, 15).ToList().ForEach(i => game.IncrementStarsScore());
            Die();
            Run("wait 0.2");
            Assert.Equal(0, Scores("1001"));

            Run("click restart");
            Run("tap");
            Run("wait 0.15");
            Enumerable.Range(0, 7).ToList().ForEach(i => game.IncrementTrunksScore());
            Enumerable.Range(0, 23).ToList().ForEach(i => game.IncrementStarsScore());
            Die();
            // 23 stars count as +2, a tenth rounded down, so 7 trunks plus 2 give a total of 9,
            // which becomes the best.
            Assert.Contains("TrunksScore \"7\"\n      StarsNumber \"23\"\n      StarsScore \"+2\"", Run("wait 0"));
            Assert.Contains("TotalScore \"9\"", Run("wait 0"));
            Assert.Equal(9, Best("1001"));
        }

        [Fact]
        public void InterstitialSkipsGameFourAndFallsBackWhenNoneIsReady()
        {
            // With NUM_GAMES at 4, no interstitial is requested during that run.
            Const.NUM_GAMES = 4;
            Play();
            Run("tap");
            Run("wait 0.2");
            Assert.DoesNotContain("Request Interstitial", Log.ToString());
            Die();
            Run("click restart");

            // With NUM_GAMES at 8 the next run requests an interstitial.
            Const.NUM_GAMES = 8;
            Run("tap");
            Run("wait 0.2");
            Assert.Contains("Request Interstitial", Log.ToString());
            AdMob.displayInterstital();
            Die();
            Run("wait 2.1");
            // After the ad, NUM_GAMES ends at MIN_GAMES_FOR_INTERSTITIALS.
            Assert.Equal(Const.MIN_GAMES_FOR_INTERSTITIALS, Const.NUM_GAMES);
        }

        [Fact]
        public void CrashAnimationFollowsWhereTheBirdHitWithOneSound()
        {
            Play();
            var bird = Find<Bird>("Bird");
            var prefab = Find<TreeSpawner>("TreeSpawner").TreePrefab;
            Run("tap");
            Run("wait 0.3");
            var tree = (GameObject)Object.Instantiate(prefab);
            // A tree placed 0.7 ahead and 2.5 above the bird makes it crash into the side, giving
            // the "wallcrash" animation.
            tree.transform.position = bird.transform.position + new Vector3(0.7f, 2.5f, 0f);
            Assert.True(Until(bird.isDead, 1f));
            Assert.Equal("wallcrash", bird.GetComponent<SkeletonAnimation>().animationName);
            Die();
            Assert.True(Until(() => bird.GetComponent<SkeletonAnimation>().animationName == "death"));
            // The crash plays one Hit sound and no Fall sound, and the animation moves on to
            // "death".
            Assert.Equal(1, Count("Sound: Hit"));
            Assert.Equal(0, Count("Sound: Fall"));

            Run("click restart");
            Run("tap");
            Run("wait 0.15");
            tree = (GameObject)Object.Instantiate(prefab);
            // A tree 1.15 below the bird makes it land on top, giving the "hit" animation instead.
            tree.transform.position = bird.transform.position + new Vector3(0f, -1.15f, 0f);
            Assert.True(Until(bird.isDead, 0.5f));
            Assert.Equal("hit", bird.GetComponent<SkeletonAnimation>().animationName);
        }

        [Fact]
        public void FriendsStripRebuildsOnlyForNewerData()
        {
            Environment.SetEnvironmentVariable("FB_USER", "1002");
            LogIn();
            Play();
            var strip = Find<dfScrollPanel>("FriendsScorePanel").transform;
            Assert.Equal(2, strip.childCount);
            // The label is overwritten by hand so a rebuild would show: a redownload with nothing
            // newer leaves "kept" in place.
            strip.GetChild(0).GetComponentInChildren<dfLabel>().Text = "kept";
            SocialManager.Instance.GetFacebookFriendsHighscores();
            Run("wait 1");
            Assert.Equal("kept", strip.GetChild(0).GetComponentInChildren<dfLabel>().Text);

            // Saving 12 is newer data, so the strip is rebuilt and its first label reads 12.
            SocialManager.Instance.SaveScore(new Score { Type = Score.ScoreType.Single, Total = 12 });
            Assert.Equal("12", strip.GetChild(0).GetComponentInChildren<dfLabel>().Text);
        }

        /// <summary>
        /// Trees are found as Scrollable objects named as clones of the tree prefab.
        /// </summary>
        private static Transform[] Trees() =>
            Object.FindObjectsOfType<Scrollable>().Where(s => s.gameObject.name == "Tree(Clone)").Select(s => s.transform).ToArray();
    }
}
