using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BattleHavoc.Tests
{
    /// <summary>
    /// Runs the real game frame by frame, with keys held as a player would hold them. A process runs one
    /// game, as a player's does, so every test shares it.
    /// </summary>
    internal sealed class GameDriver
    {
        private static GameDriver s_shared;
        public static GameDriver Shared { get { return s_shared ?? (s_shared = new GameDriver()); } }

        public const float Frame = 1.0f / 30.0f;
        public readonly BattleHavocGame Game;
        public BattleHavocModule Module { get { return (BattleHavocModule)Game.ActiveModule; } }

        static GameDriver()
        {
            string data = Path.Combine(Path.GetTempPath(), "battlehavoc-tests-" + Environment.ProcessId);
            if (Directory.Exists(data)) Directory.Delete(data, true);
            Environment.SetEnvironmentVariable("BATTLEHAVOC_DATA", data);
        }

        /// <summary>What the start showed: the first state, and the seconds the logo intro took to reach the start screen.</summary>
        public readonly BattleHavocModule.BattleHavocSystemStates FirstState;
        public readonly float IntroSeconds;

        private GameDriver()
        {
            PlayerInput.ReadKeyboard = () => new KeyboardState();
            DreamscapeEngine.DreamRandom.s_random = new Random(7);
            Game = new BattleHavocGame();
            Game.RunOneFrame();
            FirstState = Module.SystemState;
            for (; IntroSeconds < 15 && !AtStartScreen(); IntroSeconds += Frame) Step(new Keys[0]);
        }

        private bool AtStartScreen() { return Field<object>("IntroState").ToString() == "StartScreen" && Module.TextureDrawColor.A == 255; }

        public T Field<T>(string name) { return Private<T>(Module, name); }

        /// <summary>A field of the object, else a property, whatever its access.</summary>
        public static T Private<T>(object o, string name)
        {
            const BindingFlags all = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
            FieldInfo f = o.GetType().GetField(name, all);
            return (T)(f != null ? f.GetValue(o) : o.GetType().GetProperty(name, all).GetValue(o));
        }

        /// <summary>Runs frames with the keys held until the condition holds (loading threads get real time).</summary>
        public void RunUntil(Func<bool> done, float seconds, params Keys[] held)
        {
            for (float t = 0; t < seconds && !done(); t += Frame) Step(held);
            Assert.True(done(), "the game did not get there: " + Module.SystemState + ", loading " + Module.IsLoadingActive);
        }

        public void Run(float seconds, params Keys[] held)
        {
            for (float t = 0; t < seconds; t += Frame) Step(held);
        }

        private void Step(Keys[] held)
        {
            PlayerInput.ReadKeyboard = () => new KeyboardState(held);
            // As the game's own frame does: MonoGame's dispatcher frees finished sounds.
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
            Module.Step(Frame);
            Module.Draw();
            if (Module.IsLoadingActive) Thread.Sleep(5);
        }

        /// <summary>One press: a frame with the key down, then a frame with it up.</summary>
        public void Press(Keys key)
        {
            Run(Frame, key);
            Run(Frame);
        }

        /// <summary>The text of the message box in front, or null while none shows.</summary>
        public static string MessageText
        {
            get
            {
                object front = ((System.Collections.IEnumerable)typeof(DreamscapeEngine.MessageBox)
                    .GetField("s_queue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Cast<object>().FirstOrDefault();
                return front == null ? null : string.Join(" ", (string[])front.GetType().GetField("Lines").GetValue(front));
            }
        }

        /// <summary>To the main menu's root screen: through the start screen the first time, else back from where the last test left it.</summary>
        public MainMenuView ToMainMenu()
        {
            if (Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Intro)
            {
                RunUntil(AtStartScreen, 15);
                Run(0.2f, Keys.Space);
            }
            else if (Module.SystemState != BattleHavocModule.BattleHavocSystemStates.Menu)
            {
                RunUntil(() => !Module.IsLoadingActive, 30);
                Module.GoToState(BattleHavocModule.BattleHavocSystemStates.Menu);
            }
            RunUntil(() => Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Menu && !Module.IsLoadingActive
                && Field<ScreenSet>("MainMenu") != null, 15);
            while (DreamscapeEngine.MessageBox.IsVisible) Press(Keys.Space);
            MainMenuView menu = new MainMenuView(this);
            if (!(menu.Active is BattleHavoc.Game.Module.Menu.RootScreen)) menu.Set.ChangeScreen(typeof(BattleHavoc.Game.Module.Menu.RootScreen), false);
            Run(0.5f);
            return menu;
        }
    }

    internal static class MatchDriver
    {
        /// <summary>Main menu > Multiplayer > Create Match on a Platform map: the lobby with both keyboard pads' tanks loaded.</summary>
        public static void ToLocalLobby(this GameDriver game, bool deathmatch = false, bool oneMinute = false)
        {
            MainMenuView menu = game.ToMainMenu();
            menu.Choose("Multiplayer");
            // The screens keep what an earlier visit chose, so every option is set by name.
            menu.Option("Server Type", "Local");
            menu.Choose("Create Match");
            menu.Option("Map Type", "Platforms");
            menu.Option("Game Mode", deathmatch ? "Deathmatch" : "Elimination");
            menu.Option("Round Count", "5");
            menu.Option("Round Duration", deathmatch || oneMinute ? "1 Minute" : "Unlimited");
            menu.Choose("Create Game");
            game.RunUntil(() => game.Module.SystemState == BattleHavocModule.BattleHavocSystemStates.Lobby && game.Field<bool>("IsMissionLoaded"), 20);
        }

        /// <summary>The host's A in the lobby, then the countdown, until the tanks may move.</summary>
        public static void ToLocalMatch(this GameDriver game, bool deathmatch = false, bool oneMinute = false)
        {
            game.ToLocalLobby(deathmatch, oneMinute);
            game.Run(0.5f);
            game.Press(Keys.Space);
            game.RunUntil(() => game.Module.SystemState == BattleHavocModule.BattleHavocSystemStates.MultiPlayer
                && !BattleHavoc.Game.Entities.Units.Tank.ActiveTanks.Exists(t => t.FreezeInput), 20);
        }
    }

    /// <summary>A screen set of the module (by its field name: MainMenu, GameMenu, SinglePlayerMenu).</summary>
    internal class MainMenuView
    {
        private readonly GameDriver m_driver;
        private readonly string m_field;
        public MainMenuView(GameDriver driver, string field = "MainMenu") { m_driver = driver; m_field = field; }
        public ScreenSet Set { get { return m_driver.Field<ScreenSet>(m_field); } }
        public Screen Active { get { return Set.ActiveScreens.Last(); } }
        public Item Selected { get { return Active.Items.FirstOrDefault(i => i.IsSelected); } }
        /// <summary>Down to the option, then right until it shows the value.</summary>
        public void Option(string item, string value)
        {
            for (int i = 0; i < 10 && SelectedText != item; i++) m_driver.Press(Keys.S);
            BattleHavoc.Game.Module.Menu.SimpleSelectItem option = (BattleHavoc.Game.Module.Menu.SimpleSelectItem)Selected;
            for (int i = 0; i < 12 && option.SelectedName != value; i++) m_driver.Press(Keys.D);
            Assert.Equal(value, option.SelectedName);
        }

        /// <summary>Down until the item is selected, then A.</summary>
        public void Choose(string item)
        {
            for (int i = 0; i < 10 && SelectedText != item; i++) m_driver.Press(Keys.S);
            Assert.Equal(item, SelectedText);
            m_driver.Press(Keys.Space);
        }

        public string SelectedText
        {
            get { return (string)typeof(BattleHavoc.Game.Module.Menu.SimpleTextItem).GetField("Text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Selected); }
        }
    }
}
