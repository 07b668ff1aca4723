using System;
using System.IO;
using System.Linq;
using Host;
using Parse;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from a clean world, as a first launch: objects unloaded, stand-ins and
    /// PlayerPrefs reset, no games played. The console, where the log goes, is kept in Log.
    /// </summary>
    public abstract class World : IDisposable
    {
        protected readonly StringWriter Log = new StringWriter();

        private readonly TextWriter _console = Console.Out;

        protected World(string facebookUser = "1001")
        {
            Console.SetOut(Log);
            Environment.SetEnvironmentVariable("FB_USER", facebookUser);
            PlayerPrefs.DeleteAll();
            Const.NUM_GAMES = 0;
            Scenes.Start();
            Run("wait 0.1");
        }

        public void Dispose() => Console.SetOut(_console);

        protected static string Run(string command) => Program.Run(command);

        /// <summary>
        /// Runs frames until the condition holds, for at most the given seconds of game time.
        /// </summary>
        protected static bool Until(Func<bool> condition, float seconds = 5f)
        {
            for (int frame = 0; frame < seconds * 60 && !condition(); frame++)
            {
                Engine.Frame();
            }
            return condition();
        }

        protected int Count(string logLine) => Log.ToString().Split(logLine).Length - 1;

        protected static T Find<T>(string name) where T : Component =>
            Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.name == name);

        protected static string Text(string label) => Find<dfLabel>(label)?.Text;

        protected static bool Shown(string control) => Find<dfControl>(control) is dfControl c && Scenes.Shown(c);

        /// <summary>
        /// The player's best total on the Parse leaderboard.
        /// </summary>
        protected static int Best(string facebookId) =>
            new ParseQuery<Leaderboard>().WhereMatchesQuery("user", ParseUser.Query.WhereEqualTo("fbId", facebookId)).FindAsync().Result.Single().Total;

        /// <summary>
        /// How many of the player's scores are saved on Parse.
        /// </summary>
        protected static int Scores(string facebookId) =>
            new ParseQuery<Score>().WhereMatchesQuery("user", ParseUser.Query.WhereEqualTo("fbId", facebookId)).FindAsync().Result.Count();

        protected static void LogIn()
        {
            Run("click facebook");
            Assert.True(Until(() => Shown("UserScorePanel")));
        }

        protected static void Play()
        {
            Run("click play");
            Assert.True(Until(() => Find<Bird>("Bird") != null));
            Run("wait 0.1");
        }

        /// <summary>
        /// Starts a run and taps the bird through the gaps until it holds the given trunks.
        /// </summary>
        protected static void Fly(int trunks)
        {
            var bird = Find<Bird>("Bird");
            Run("tap");
            for (int frame = 0; frame < 3600 && Text("Trunks") != trunks.ToString() && !bird.isDead(); frame++)
            {
                var next = Object.FindObjectsOfType<Scrollable>()
                    .Where(s => s.gameObject.name == "Tree(Clone)" && s.transform.position.x > bird.transform.position.x - 0.7f)
                    .OrderBy(s => s.transform.position.x).FirstOrDefault();
                float gap = next == null ? 0f : next.transform.position.y;
                Run(bird.transform.position.y < gap - 0.8f && bird.rigidbody2D.velocity.y <= 0f ? "tap" : "wait 0");
            }
            Assert.Equal(trunks.ToString(), Text("Trunks"));
        }

        /// <summary>
        /// Stops tapping until the end menu shows.
        /// </summary>
        protected static void Die() => Assert.True(Until(() => Shown("EndMenu")));
    }
}
