/*
 * An options page inside the in-game menu. Its three select items write their values straight into
 * the global game settings whenever the selection changes. Activate moves each item back to the
 * entry that matches the current settings. Pressing B closes the whole in-game menu instead of
 * stepping back one screen.
 */
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine.Networking;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BattleHavoc.Game.Module.Menu
{
    class IGOptionsScreen : IGBaseScreen
    {
        //Menu Items
        SimpleSelectItem m_player_names, m_music_volume, m_sound_volume;

        public IGOptionsScreen(GameModule module, ScreenSet set) : base(module, set)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            //Sound volume
            m_sound_volume = new SimpleSelectItem("Sound Volume");
            // The items sit at x 640 in a column 55 pixels apart (280, 335, 390). Each volume
            // entry pairs a label with a boxed float from 0 to 1 in tenths, and the change handler
            // unboxes it with a float cast, so the entries must stay float values.
            m_sound_volume.Center = new Vector2(640, 280);
            m_sound_volume.AddItem("Off",0f);
            m_sound_volume.AddItem("1",0.1f);
            m_sound_volume.AddItem("2",0.2f);
            m_sound_volume.AddItem("3", 0.3f);
            m_sound_volume.AddItem("4",0.4f);
            m_sound_volume.AddItem("5",0.5f);
            m_sound_volume.AddItem("6",0.6f);
            m_sound_volume.AddItem("7",0.7f);
            m_sound_volume.AddItem("8", 0.8f);
            m_sound_volume.AddItem("9",0.9f);
            m_sound_volume.AddItem("10",1f);
            m_sound_volume.OnSelectionChanged = () =>
                {
                    float val = (float)m_sound_volume.SelectedObject;

                    // The setting changes as soon as the selection moves; there is no confirm
                    // step.
                    DreamscapeEngine.Settings.Game.SoundVolume = val;
                };
            Items.Add(m_sound_volume);

            //Music volume
            m_music_volume = new SimpleSelectItem("Music Volume");
            m_music_volume.Center = new Vector2(640, 335);
            m_music_volume.AddItem("Off", 0f);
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
            m_music_volume.OnSelectionChanged = () =>
            {
                float val = (float)m_music_volume.SelectedObject;
                DreamscapeEngine.Settings.Game.MusicVolume = val;
            };
            Items.Add(m_music_volume);

            //Show player names
            m_player_names = new SimpleSelectItem("Player Names");
            // These entries carry booleans, which the handler reads back with a bool cast.
            m_player_names.Center = new Vector2(640, 390);
            m_player_names.AddItem("Off", false);
            m_player_names.AddItem("On", true);
            m_player_names.OnSelectionChanged = () =>
            {
                DreamscapeEngine.Settings.Game.ShowPlayerNames = (bool)m_player_names.SelectedObject;
            };
            Items.Add(m_player_names);
        }

        public override void Activate()
        {
            // After the base activation, each volume is scaled by 10 to find its label; for
            // example, 0.5 gives "5". Zero is handled separately because 0 × 10 would give "0",
            // which no item is named.
            base.Activate();

            //Init selections
            if (DreamscapeEngine.Settings.Game.SoundVolume == 0)
                m_sound_volume.SelectItemByName("Off");
            else
                m_sound_volume.SelectItemByName((DreamscapeEngine.Settings.Game.SoundVolume * 10).ToString());

            if (DreamscapeEngine.Settings.Game.MusicVolume == 0)
                m_music_volume.SelectItemByName("Off");
            else
                m_music_volume.SelectItemByName((DreamscapeEngine.Settings.Game.MusicVolume * 10).ToString());

            m_player_names.SelectItemByName(DreamscapeEngine.Settings.Game.ShowPlayerNames ? "On" : "Off");
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }

        public override void HandleInput(PlayerInput inputState)
        {
            base.HandleInput(inputState);

            // B closes the entire in-game menu and resumes the game through IGMenu.Close. Set is
            // cast with as, so this screen assumes it belongs to an IGMenu.
            if (inputState.ButtonB.IsNewlyPressed)
                (Set as IGMenu).Close();
        }

        public override void Draw()
        {
            base.Draw();
        }
    }
}
