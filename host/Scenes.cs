// The part of the engine that Unity's scene files hold: builds "MainMenu" and "GameScene" in code,
// with their objects, components, field values and button bindings, and describes what is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Parse;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Scenes
    {
        /// <summary>
        /// The loaded scene's controls by the names the user clicks, and the handler each calls.
        /// </summary>
        public static readonly Dictionary<string, (dfControl control, Action handler)> Buttons = new Dictionary<string, (dfControl, Action)>();

        /// <summary>
        /// Starts the world afresh, as a launch does, and loads the main menu.
        /// </summary>
        public static void Start()
        {
            Engine.RegisterScene("MainMenu", BuildMainMenu);
            Engine.RegisterScene("GameScene", BuildGameScene);
            ParseClient.Initialize("host-application-id", "host-dotnet-key");
            Engine.Restart("MainMenu");
        }

        /// <summary>
        /// The controls a player sees, indented by depth, then the animations (the bird) and the trees.
        /// </summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            foreach (var control in Object.FindObjectsOfType<dfControl>().Where(c => c.Parent == null))
            {
                Describe(control, "", text);
            }
            foreach (var animation in Object.FindObjectsOfType<SkeletonAnimation>().Where(a => a.renderer.enabled))
            {
                var position = animation.transform.position;
                text.AppendLine($"{animation.gameObject.name} at ({position.x:0.00}, {position.y:0.00}), tilt {animation.transform.eulerAngles.z:0.0}, {animation.animationName}");
            }
            foreach (var tree in Object.FindObjectsOfType<Scrollable>().Where(s => s.gameObject.name.StartsWith("Tree")))
            {
                var marker = tree.GetComponentInChildren<PlayerMarker>();
                text.AppendLine($"Tree at x {tree.transform.position.x:0.00}, gap at y {tree.transform.position.y:0.00}" + (marker != null ? ", marker " + marker.URL : ""));
            }
            return text.ToString();
        }

        public static bool Shown(dfControl control) =>
            control.gameObject.activeInHierarchy && control.IsVisible && control.Opacity > 0f && (control.Parent == null || Shown(control.Parent));

        private static void Describe(dfControl control, string indent, StringBuilder text)
        {
            if (!Shown(control))
            {
                return;
            }
            text.Append(indent + control.gameObject.name);
            text.Append(control switch
            {
                dfLabel label => " \"" + label.Text + "\"",
                dfCheckbox box => box.IsChecked ? " [x]" : " [ ]",
                dfWebSprite sprite => " " + sprite.URL,
                dfCoverflow coverflow => $" item {coverflow.selectedIndex + 1} of {coverflow.Count}",
                _ => ""
            });
            text.Append(!control.IsEnabled && (control is dfButton || control is dfCheckbox) ? " (disabled)" : "");
            text.AppendLine(control.Opacity < 1f ? $" (opacity {control.Opacity:0.##})" : "");
            for (int i = 0; i < control.transform.childCount; i++)
            {
                var child = control.transform.GetChild(i).GetComponent<dfControl>();
                if (child != null)
                {
                    Describe(child, indent + "  ", text);
                }
            }
        }

        private static void BuildMainMenu()
        {
            Buttons.Clear();
            Node("Main Camera", null).AddComponent<Camera>();
            Node("ParseInitialization", null).AddComponent<ExtraParseInitialization>();
            // Its Awake saves the sound default that the menu's sound box shows.
            Sounds();
            var ui = Node("UI", null).transform;
            var menu = Node("MenuManager", null).AddComponent<MenuManager>();
            menu.MusicManager = Music();
            menu.FacebookButton = Control<dfButton>("FacebookButton", ui);
            Fade(menu.FacebookButton, 0.5f, 1f);
            menu.PlayButton = Control<dfButton>("PlayButton", ui);
            var optionsButton = Control<dfButton>("OptionsButton", ui);
            menu.OptionsPanel = Control<dfScrollPanel>("OptionsPanel", ui);
            Fade(menu.OptionsPanel, 0f, 1f);
            menu.MusicButton = Control<dfCheckbox>("MusicOff", menu.OptionsPanel.transform);
            menu.SoundButton = Control<dfCheckbox>("SoundOff", menu.OptionsPanel.transform);
            menu.LoadingAnimation = Node("LoadingAnimation", null).AddComponent<SkeletonAnimation>();
            menu.LoadingAnimation.animationName = "loading";
            menu.LoadingAnimation.gameObject.AddComponent<Renderer>();
            menu.UserScorePanel = Control<dfPanel>("UserScorePanel", ui, false);
            Control<dfWebSprite>("Avatar", menu.UserScorePanel.transform);
            Label("BestTotal", menu.UserScorePanel.transform, "");

            Bind("facebook", menu.FacebookButton, menu.FacebookClicked);
            Bind("play", menu.PlayButton, menu.StartGame);
            Bind("options", optionsButton, menu.OptionsButtonClicked);
            Bind("music", menu.MusicButton, menu.MusicButtonClicked);
            Bind("sound", menu.SoundButton, menu.SoundButtonClicked);
        }

        private static void BuildGameScene()
        {
            Buttons.Clear();
            Node("Main Camera", null).AddComponent<Camera>();
            var sounds = Sounds();
            sounds.TapBirdSound = new AudioClip("Tap");
            sounds.FallSound = new[] { new AudioClip("Fall1"), new AudioClip("Fall2") };
            sounds.Hitsound = new AudioClip("Hit");
            sounds.StarSound = new AudioClip("Star");
            sounds.TreeCountSound = new AudioClip("TreeCount");
            sounds.PauseSound = new AudioClip("Pause");
            sounds.GameOverSound = new AudioClip("GameOver");

            var birdObject = Node("Bird", null, -1f, 0f);
            birdObject.AddComponent<Rigidbody2D>().isKinematic = true;
            birdObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.4f);
            birdObject.AddComponent<Renderer>().size = new Vector2(0.6f, 0.5f);
            birdObject.AddComponent<SkeletonAnimation>().animationName = "fly";
            var bird = birdObject.AddComponent<Bird>();
            // Over one physics step this gives 376/60 = 6.3 units a second up: about two units.
            bird.TouchForce = 376f;
            bird.AudioManager = sounds;

            var cloud = Engine.MakePrefab(Node("Cloud", null));
            cloud.AddComponent<Renderer>().size = new Vector2(1.5f, 0.8f);
            var drift = cloud.AddComponent<Scrollable>();
            drift.Speed = new Vector2(0.5f, 0f);
            drift.LeftLimitPositionX = -5f;
            var cloudSpawner = Node("CloudSpawner", null, 4.5f, 0f).AddComponent<CloudSpawner>();
            cloudSpawner.CloudPrefabs = new[] { cloud };
            cloudSpawner.MinSpawnY = 2.5f;
            cloudSpawner.MaxSpawnY = 4.5f;
            cloudSpawner.TimeForSpawn = 4f;

            var treeSpawner = Node("TreeSpawner", null, 4.5f, 0f).AddComponent<TreeSpawner>();
            treeSpawner.TreePrefab = Tree();
            treeSpawner.MinSpawnY = -1.5f;
            treeSpawner.MaxSpawnY = 2f;
            treeSpawner.TimeForSpawn = 2f;

            var ui = Node("UI", null).transform;
            var tapTap = Label("TapTap", ui, "Tap to fly!").gameObject;
            var trunks = Label("Trunks", Control<dfPanel>("TrunksPanel", ui).transform, "0");
            Move(trunks.Parent, new Vector3(0f, 200f, 0f));
            var stars = Label("Stars", Control<dfPanel>("StarsPanel", ui).transform, "0");
            Move(stars.Parent, new Vector3(0f, 240f, 0f));
            var pauseButton = Control<dfButton>("PauseButton", ui, false);
            var inviteButton = Control<dfButton>("InviteButton", ui);
            var pauseMenu = Control<dfPanel>("PauseMenu", ui, false);
            var resumeButton = Control<dfButton>("ResumeButton", pauseMenu.transform);
            var menuButton = Control<dfButton>("MenuButton", pauseMenu.transform);
            var friendsScorePanel = Control<dfScrollPanel>("FriendsScorePanel", ui);
            var friendScore = Engine.MakePrefab(Node("FriendScore", null));
            friendScore.AddComponent<dfPanel>();
            Control<dfWebSprite>("Picture", friendScore.transform);
            Label("Total", friendScore.transform, "");

            var endPanel = Control<dfPanel>("EndMenu", ui, false);
            var endMenu = endPanel.gameObject.AddComponent<EndMenu>();
            endMenu.InTween = Move(endPanel, Vector3.zero);
            endMenu.CoverFlow = Control<dfCoverflow>("CoverFlow", endPanel.transform);
            var results = Control<dfPanel>("Results", endMenu.CoverFlow.transform).transform;
            endMenu.TrunksScore = Label("TrunksScore", results, "0");
            endMenu.StarsNumber = Label("StarsNumber", results, "0");
            endMenu.StarsScore = Label("StarsScore", results, "");
            endMenu.StarsHint = Label("StarsHint", results, "Every 10 stars make a point");
            endMenu.TotalScore = Label("TotalScore", results, "0");
            var highscores = Control<dfPanel>("Highscores", endMenu.CoverFlow.transform);
            endMenu.HighscoresPanel = Control<dfScrollPanel>("HighscoresPanel", highscores.transform);
            var row = Engine.MakePrefab(Node("Row", null));
            row.AddComponent<dfPanel>();
            var rowScore = row.AddComponent<RowScore>();
            rowScore.PositionLabel = Label("Position", row.transform, "");
            rowScore.RemoteAvatar = Control<dfWebSprite>("Avatar", row.transform);
            rowScore.NameLabel = Label("Name", row.transform, "");
            rowScore.ScoreLabel = Label("Score", row.transform, "");
            endMenu.RowHighscorePrefab = row;
            var social = Control<dfPanel>("Social", endMenu.CoverFlow.transform);
            var shareButton = Control<dfButton>("ShareButton", social.transform);
            // At the first item only a move right stays in range, so only the right arrow pulses.
            endMenu.LeftArrow = Control<dfButton>("LeftArrow", endPanel.transform);
            endMenu.LeftArrow.IsEnabled = false;
            Fade(endMenu.LeftArrow, 1f, 0.4f);
            endMenu.RightArrow = Control<dfButton>("RightArrow", endPanel.transform);
            Fade(endMenu.RightArrow, 1f, 0.4f).Play();
            var restartButton = Control<dfButton>("RestartButton", endPanel.transform);

            var popupPanel = Control<dfPanel>("BeatPopup", ui, false);
            Fade(popupPanel, 0f, 1f);
            var popup = popupPanel.gameObject.AddComponent<BeatPopup>();
            popup.Picture = Control<dfWebSprite>("Picture", popupPanel.transform);
            popup.Name = Label("Name", popupPanel.transform, "");
            popup.PublishLabel = Label("PublishLabel", popupPanel.transform, "");
            var okButton = Control<dfButton>("OkButton", popupPanel.transform);
            var cancelButton = Control<dfButton>("CancelButton", popupPanel.transform);

            var game = Node("GameManager", null).AddComponent<GameManager>();
            game.bird = bird;
            game.tapTapObject = tapTap;
            game.cloudSpawner = cloudSpawner;
            game.treeSpawner = treeSpawner;
            game.groundLayers = new[] { Layer("Hills", 0.5f, -3f, false), Layer("Ground", 2f, -4.5f, true) };
            game.StarsScoreLabel = stars;
            game.TrunksScoreLabel = trunks;
            game.pauseButton = pauseButton;
            game.PauseMenu = pauseMenu;
            game.FriendsScorePanel = friendsScorePanel;
            game.FriendsScorePrefab = friendScore;
            game.EndMenu = endMenu;
            game.BeatPopup = popup;
            game.AudioManager = sounds;
            game.MusicManager = Music();

            Bind("pause", pauseButton, game.PauseGame);
            Bind("resume", resumeButton, game.ResumeGame);
            Bind("menu", menuButton, game.ShowMainMenu);
            Bind("invite", inviteButton, game.InviteFriendsPressed);
            Bind("restart", restartButton, game.RestartGame);
            Bind("share", shareButton, game.ShareScorePressed);
            Bind("left", endMenu.LeftArrow, endMenu.LeftArrowClicked);
            Bind("right", endMenu.RightArrow, endMenu.RightArrowClicked);
            Bind("ok", okButton, popup.OkPressed);
            Bind("cancel", cancelButton, popup.CancelPressed);
        }

        /// <summary>
        /// Two trunks with a gap of three units between them, the hole and its star in the gap, and
        /// a marker for a friend's avatar.
        /// </summary>
        private static GameObject Tree()
        {
            var tree = Engine.MakePrefab(Node("Tree", null));
            var scroll = tree.AddComponent<Scrollable>();
            scroll.Speed = new Vector2(2f, 0f);
            scroll.LeftLimitPositionX = -5f;
            TreePart(tree, "Tree", 0f, 6.5f, 0.8f, false);
            TreePart(tree, "Tree", 0f, -6.5f, 0.8f, false);
            TreePart(tree, "TrunkHole", 0f, 0f, 0.8f, true);
            TreePart(tree, "Star", 0.2f, 0f, 0.3f, true);
            var marker = Node("PlayerMarker", tree.transform).AddComponent<PlayerMarker>();
            marker.AvatarPosition = Node("AvatarPosition", marker.transform, 0f, 2f);
            return tree;
        }

        private static void TreePart(GameObject tree, string tag, float x, float y, float width, bool trigger)
        {
            var part = Node(tag, tree.transform, x, y);
            part.tag = tag;
            var collider = part.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(width, trigger ? 3f : 10f);
            collider.isTrigger = trigger;
        }

        /// <summary>
        /// A looping layer of three parts side by side; the parts of a solid one are the ground.
        /// </summary>
        private static Parallax Layer(string name, float speed, float y, bool solid)
        {
            var layer = Node(name, null, 0f, y).AddComponent<Parallax>();
            layer.speed = new Vector2(speed, 0f);
            layer.isLooping = true;
            for (int i = -1; i <= 1; i++)
            {
                var part = Node(name + "Part", layer.transform, i * 4f, 0f);
                part.AddComponent<Renderer>().size = new Vector2(4f, 1f);
                if (solid)
                {
                    part.tag = "Ground";
                    part.AddComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
                }
            }
            return layer;
        }

        private static AudioManager Sounds()
        {
            var audio = Node("AudioManager", null);
            audio.AddComponent<AudioSource>();
            var sounds = audio.AddComponent<AudioManager>();
            sounds.ButtonSound = new AudioClip("Button");
            return sounds;
        }

        private static MusicManager Music()
        {
            var music = Node("MusicManager", null);
            music.AddComponent<AudioSource>();
            var manager = music.AddComponent<MusicManager>();
            manager.GameMusic = new AudioClip("GameMusic");
            manager.MenuMusic = new AudioClip("MenuMusic");
            return manager;
        }

        private static GameObject Node(string name, Transform parent, float x = 0f, float y = 0f)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.parent = parent;
            gameObject.transform.localPosition = new Vector3(x, y, 0f);
            return gameObject;
        }

        private static T Control<T>(string name, Transform parent, bool visible = true) where T : dfControl
        {
            var control = Node(name, parent).AddComponent<T>();
            control.IsVisible = visible;
            return control;
        }

        private static dfLabel Label(string name, Transform parent, string text)
        {
            var label = Control<dfLabel>(name, parent);
            label.Text = text;
            return label;
        }

        private static dfTweenFloat Fade(dfControl control, float start, float end)
        {
            var tween = control.gameObject.AddComponent<dfTweenFloat>();
            tween.StartValue = start;
            tween.EndValue = end;
            return tween;
        }

        private static dfTweenVector3 Move(dfControl control, Vector3 end)
        {
            var tween = control.gameObject.AddComponent<dfTweenVector3>();
            tween.EndValue = end;
            return tween;
        }

        /// <summary>
        /// A checkbox toggles itself before its handler runs.
        /// </summary>
        private static void Bind(string name, dfControl control, Action handler) =>
            Buttons[name] = (control, control is dfCheckbox box ? () => { box.IsChecked = !box.IsChecked; handler(); } : handler);
    }
}
