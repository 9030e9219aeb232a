/*
 * Provides an options menu whose selectors write straight into the engine's global game settings
 * whenever their selection changes. Initialize loads two textures, builds five menu items with
 * their callbacks and must run before Activate, which reads the fields it creates. Each activation
 * does the reverse: it reads the current settings back into the selectors, so the menu always
 * opens showing the stored values. Update runs a pending JoinCommand once the module is not
 * paused, and Draw adds a logo after the base screen's drawing.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;

namespace BattleHavoc.Game.Module.Menu
{
    class OptionsScreen : BaseScreen
    {
        delegate void JoinCommandDelegate();
        /// <summary>
        /// Holds a single pending action; Update invokes it only while the module is unpaused and
        /// then clears it, so it runs once.
        /// </summary>
        JoinCommandDelegate JoinCommand;

        Texture2D ControllerOverlayTexture;
        Texture2D DravoTiaLogo;

        SimpleSelectItem m_player_names;
        SimpleSelectItem m_music_volume;
        SimpleSelectItem m_sound_volume;

        public OptionsScreen(GameModule module, ScreenSet set)
            : base(module, set)
        {

        }

        public override void Initialize()
        {
            base.Initialize();

            // The controls texture comes from the global content pool and the logo from the menu
            // pool; both are loaded once here and reused by the Controls item and by Draw.
            ControllerOverlayTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global_Content,
                @"Textures\Interface\Tutorial\controls_panel");
            DravoTiaLogo = ParentModule.Content.Load<Texture2D>(ResourcePool.Menu_Content, @"Textures\Interface\qsi_logo");

            PanelTop = 200;

            // - - - -
            // Menu items
            m_sound_volume = new SimpleSelectItem("Sound Volume");
            // Items share x = 640 and stack downward by y, so adding an item means choosing a free
            // y between its neighbours.
            m_sound_volume.Center = new Vector2(640, 245);
            // Eleven steps map each label to a volume in tenths, "Off" = 0.0 through "10" = 1.0;
            // Activate finds an item by the label volume × 10 gives, so labels and values must
            // stay in step.
            m_sound_volume.AddItem("Off", 0.0f);
            m_sound_volume.AddItem("1", 0.1f);
            m_sound_volume.AddItem("2", 0.2f);
            m_sound_volume.AddItem("3", 0.3f);
            m_sound_volume.AddItem("4", 0.4f);
            m_sound_volume.AddItem("5", 0.5f);
            m_sound_volume.AddItem("6", 0.6f);
            m_sound_volume.AddItem("7", 0.7f);
            m_sound_volume.AddItem("8", 0.8f);
            m_sound_volume.AddItem("9", 0.9f);
            m_sound_volume.AddItem("10", 1.0f);
            // SelectedObject is unboxed as float, so every value added to this selector must be a
            // float; a boxed double or int would throw InvalidCastException here.
            m_sound_volume.OnSelectionChanged = delegate() { float vol = (float)m_sound_volume.SelectedObject; DreamscapeEngine.Settings.Game.SoundVolume = vol; };
            Items.Add(m_sound_volume);

            m_music_volume = new SimpleSelectItem("Music Volume");
            m_music_volume.Center = new Vector2(640, 300);
            m_music_volume.AddItem("Off", 0.0f);
            m_music_volume.AddItem("1", 0.1f);
            m_music_volume.AddItem("2", 0.2f);
            m_music_volume.AddItem("3", 0.3f);
            m_music_volume.AddItem("4", 0.4f);
            m_music_volume.AddItem("5", 0.5f);
            m_music_volume.AddItem("6", 0.6f);
            m_music_volume.AddItem("7", 0.7f);
            m_music_volume.AddItem("8", 0.8f);
            m_music_volume.AddItem("9", 0.9f);
            m_music_volume.AddItem("10", 1.0f);
            // Same scheme as sound volume, written to MusicVolume instead.
            m_music_volume.OnSelectionChanged = delegate() { float vol = (float)m_music_volume.SelectedObject; DreamscapeEngine.Settings.Game.MusicVolume = vol; };
            Items.Add(m_music_volume);

            m_player_names = new SimpleSelectItem("Player Names");
            m_player_names.Center = new Vector2(640, 355);
            m_player_names.AddItem("Off", false);
            m_player_names.AddItem("On", true);
            // Values here are boxed bools, matching the bool unbox in this callback.
            m_player_names.OnSelectionChanged = delegate() { DreamscapeEngine.Settings.Game.ShowPlayerNames = (bool)m_player_names.SelectedObject; };
            Items.Add(m_player_names);

            SimpleTextItem controlsItem = new SimpleTextItem("Controls");
            controlsItem.Center = new Vector2(640, 445);
            // The cast requires ParentModule to be a BattleHavocModule; the overlay pushed is the
            // controller texture loaded above.
            controlsItem.OnUse = delegate() { ((BattleHavocModule)ParentModule).ImageOverlayManager.PushOverlay(ControllerOverlayTexture); };
            Items.Add(controlsItem);

            SimpleTextItem creditsItem = new SimpleTextItem("Credits");
            creditsItem.Center = new Vector2(640, 475);
            // Leaves this screen through the screen set rather than opening an overlay.
            creditsItem.OnUse = delegate() { Set.ChangeScreen(typeof(CreditsScreen)); };
            Items.Add(creditsItem);
            // - - - -
        }

        void JoinSystemLink()
        {
            PlayerInput.CheckForNewControllers(4, false);
            JoinCommand = delegate()
            {
                Set.ChangeScreen(typeof(ConnectScreen));
                ConnectScreen cs = Set.GetScreen(typeof(ConnectScreen)) as ConnectScreen;
                cs.JoinSystemLinkGame();
            };
        }

        void JoinLIVE()
        {
            // Allow this many controllers to be used
            PlayerInput.CheckForNewControllers(4, true);

            JoinCommand = delegate()
                {
                    // Check Trial mode
                    if (Guide.IsTrialMode)
                    {
                        MessageBox.Show(null, "You cannot play over Xbox LIVE while in Trial Mode. Please purchase the game to unlock this feature.");
                        return;
                    }

                    // Make sure all players have a valid profile
                    foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                    {
                        Player p = ParentModule.Players.GetPlayer(gamer.PlayerIndex);
                        if (p == null)
                            p = ParentModule.Players[0];

                        // Make sure has a live account
                        if (!gamer.IsSignedInToLive || !gamer.Privileges.AllowOnlineSessions)
                        {
                            MessageBox.Show(null, String.Format("{0} does not have a valid Xbox LIVE membership or is not allowed to play in online sessions.", gamer.Gamertag));
                            return;
                        }
                    }

                    // Player has access, attempt to connect
                    Set.ChangeScreen(typeof(ConnectScreen));
                    ConnectScreen cs = Set.GetScreen(typeof(ConnectScreen)) as ConnectScreen;
                    cs.JoinLiveGame();
                };
        }

        public override void Activate()
        {
            // Runs on every activation, so settings changed elsewhere show up the next time this
            // screen opens.
            base.Activate();

            // - - - -
            if (DreamscapeEngine.Settings.Game.SoundVolume == 0.0f)
                m_sound_volume.SelectItemByName("Off");
            else
                m_sound_volume.SelectItemByName((DreamscapeEngine.Settings.Game.SoundVolume * 10.0f).ToString());

            if (DreamscapeEngine.Settings.Game.MusicVolume == 0.0f)
                m_music_volume.SelectItemByName("Off");
            else
                m_music_volume.SelectItemByName((DreamscapeEngine.Settings.Game.MusicVolume * 10.0f).ToString());

            // The stored bool is mapped to the same "On"/"Off" labels added in Initialize.
            m_player_names.SelectItemByName(DreamscapeEngine.Settings.Game.ShowPlayerNames ? "On" : "Off");
            // - - - -
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Invoke our join command
            if (JoinCommand != null && !ParentModule.IsGamePaused)
            {
                JoinCommand();
                JoinCommand = null;
            }
        }

        public override void Draw()
        {
            base.Draw();

            // The logo is drawn after base.Draw at a fixed screen position through the module's
            // shared SpriteBatch.
            ParentModule.SpriteBatch.Draw(DravoTiaLogo, new Vector2(577, 478), Color.White);

        }
    }
}
