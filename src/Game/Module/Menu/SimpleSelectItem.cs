using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;

namespace BattleHavoc.Game.Module.Menu {
    /// <summary>
    /// Provides a simple text item for select boxes that displays the currently 
    /// selected text, and offers an event for selection change notifications (<see cref="OnSelectionChanged"/>).
    /// </summary>
    class SimpleSelectItem : SimpleTextItem {
        // Data members
        private SpriteFont SelectFont;
        private List<SelectItem> Items = new List<SelectItem>();
        private int SelectedIndex = 0;

        // Accessors
        public string SelectedName {
            get {
                // Index may fall outside the list after ClearItems or before any AddItem, so an
                // empty list reads as no selection (null) instead of throwing.
                if(SelectedIndex < 0 || SelectedIndex >= Items.Count) return null;
                return Items[SelectedIndex].Name;
            }
        }
        public object SelectedObject {
            get {
                if(SelectedIndex < 0 || SelectedIndex >= Items.Count) return null;
                return Items[SelectedIndex].Value;
            }
        }

        // Event fires when the selection changes.
        public ItemEventDelegate OnSelectionChanged;

        private SoundEffect SelectionChangeSoundEffect;
        private SoundEffectInstance SelectionChangeSoundEffectInstance;

        // Classes
        private class SelectItem {
            public string Name;
            public object Value;
            public Vector2 Origin;
        }


        // Constructors
        public SimpleSelectItem(string text)
            : base(text) {
        }

        // Methods

        #region Overridden Methods
        public override void LoadResources(ResourceManager content) {
            base.LoadResources(content);

            // The font only exists from here on, so origins for items added before loading are
            // measured in the loop below; items added later measure themselves in AddItem.
            SelectFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Menu, @"Fonts\Bionic_18");
            LoadSelectionChangedSound(@"Sounds\GUI\switch");

            foreach(SelectItem i in Items) {
                // Half the measured size centres the text on the draw point, e.g. a 120x24 string
                // gets origin (60, 12).
                i.Origin = SelectFont.MeasureString(i.Name) * 0.5f;
            }
        }

        public override void HandleInput(PlayerInput inputState) {
            // Check for selection change
            if(inputState.StickLeft.IsNewlyMovedRight || inputState.DPad.Right.IsNewlyPressed) {
                PlaySelectionChangeSound();
                // WrapIndex keeps the selection cycling, so stepping right from the last item
                // returns to the first.
                SelectedIndex = DreamMath.WrapIndex(Items.Count, SelectedIndex + 1);
                if(OnSelectionChanged != null) OnSelectionChanged();
            }
            else if(inputState.StickLeft.IsNewlyMovedLeft || inputState.DPad.Left.IsNewlyPressed) {
                PlaySelectionChangeSound();
                SelectedIndex = DreamMath.WrapIndex(Items.Count, SelectedIndex - 1);
                if(OnSelectionChanged != null) OnSelectionChanged();
            }
        }

        public override void Draw(SpriteBatch sb) {
            // Drawn only when something is selected; the Y offset places the selected value just
            // under the item's own label, black while highlighted and white otherwise.
            if(SelectedName != null) sb.DrawString(SelectFont, SelectedName, Center + new Vector2(0, this.StringOrigin.Y + 5), (IsSelected ? Color.Black : Color.White), 0, Items[SelectedIndex].Origin, 0.8f, SpriteEffects.None, 1);

            base.Draw(sb);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds an object to the selection list with the specified name.
        /// </summary>
        /// <param name="name">The name that is displayed.</param>
        /// <param name="value">The object in the selection.</param>
        public void AddItem(string name, object value) {
            SelectItem i = new SelectItem();
            i.Name = name;
            i.Value = value;
            // Before LoadResources the font is null, so the origin is left for LoadResources to
            // fill in.
            if(SelectFont != null) i.Origin = SelectFont.MeasureString(i.Name) * 0.5f;
            Items.Add(i);
        }

        /// <summary>
        /// Selects the name specified, otherwise selects the default item (the first).
        /// </summary>
        /// <param name="name">The name of the item to select.</param>
        public void SelectItemByName(string name) {
            for(int x=0;x<Items.Count;x++) {
                if(Items[x].Name == name) {
                    SelectedIndex = x;
                    return;
                }
            }
            // An unknown name falls back to the first item rather than keeping the old selection.
            SelectedIndex = 0;
        }

        /// <summary>
        /// Clears all added items and resets the selected index.
        /// </summary>
        public void ClearItems() {
            Items.Clear();
            SelectedIndex = 0;
        }

        /// <summary>
        /// Loads a sound that is played when the selection is changed.
        /// </summary>
        /// <param name="soundPath">The resource path to use for the sound effect.</param>
        public void LoadSelectionChangedSound(string soundPath) {
            SelectionChangeSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Persistent, soundPath);
        }

        /// <summary>
        /// Plays the selection changed sound.
        /// </summary>
        public void PlaySelectionChangeSound() {
            if(SelectionChangeSoundEffect != null) {
                // One instance is reused, so rapid presses do not stack sounds; a new press only
                // restarts it once the previous play has stopped.
                if(SelectionChangeSoundEffectInstance == null) SelectionChangeSoundEffectInstance = SelectionChangeSoundEffect.Play(0.1f);
                else if(SelectionChangeSoundEffectInstance.State == SoundState.Stopped) SelectionChangeSoundEffectInstance.Resume();
            }
        }
        #endregion
    }
}
