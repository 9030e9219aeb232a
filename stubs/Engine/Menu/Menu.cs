// Stand-in for the DreamscapeEngine's menu system (the maker's own engine, not in this repository):
// screen sets, screens and their items.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Game;

namespace DreamscapeEngine.Menu
{
    /// <summary>How a screen set changes screens; changes are instant here, so every effect looks the same.</summary>
    public enum TransitionEffectEnum { NoEffect, None = NoEffect }

    /// <summary>A menu entry: drawn by the screen, chosen with A.</summary>
    public class Item
    {
        public delegate void ItemEventDelegate();

        /// <summary>Called when the item is used (A on the selected item).</summary>
        public ItemEventDelegate OnUse;
        public Microsoft.Xna.Framework.Vector2 Center;
        public bool Enabled = true;
        public bool IsSelected { get; internal set; }
        public virtual bool IsSelectable { get { return true; } }
        public GameModule ParentModule { get; internal set; }

        public virtual void LoadResources(ResourceManager content) { }
        public virtual void HandleInput(PlayerInput inputState) { }
        public virtual void Draw(SpriteBatch sb) { }
        public virtual void Use() { if (OnUse != null) OnUse(); }
    }

    /// <summary>The items of a screen and which one is selected.</summary>
    public class ItemList : List<Item>
    {
        public delegate void SelectionChangedCallback(Item newItem);
        public event SelectionChangedCallback OnSelectionChanged;

        private readonly Screen m_screen;
        internal bool Loaded;
        internal int SelectedIndex { get; private set; } = -1;
        internal Item SelectedItem { get { return SelectedIndex >= 0 && SelectedIndex < Count ? this[SelectedIndex] : null; } }

        public ItemList(Screen screen) { m_screen = screen; }

        public new void Add(Item item)
        {
            item.ParentModule = m_screen.ParentModule;
            base.Add(item);
            if (Loaded) item.LoadResources(m_screen.ParentModule.Content);
        }

        /// <summary>Selects the item at the index (or nothing for -1) and reports it.</summary>
        internal void Select(int index)
        {
            if (SelectedItem != null) SelectedItem.IsSelected = false;
            SelectedIndex = index;
            if (SelectedItem == null) return;
            SelectedItem.IsSelected = true;
            if (OnSelectionChanged != null) OnSelectionChanged(SelectedItem);
        }

        /// <summary>The next selectable item from the selection in the given direction, wrapping; -1 if none.</summary>
        internal int NextSelectable(int from, int step)
        {
            for (int n = 1; n <= Count; n++)
            {
                int i = ((from + step * n) % Count + Count) % Count;
                if (this[i].IsSelectable) return i;
            }
            return -1;
        }
    }

    /// <summary>One menu page: Up/Down move over the selectable items, A uses, B goes back.</summary>
    public abstract class Screen
    {
        public GameModule ParentModule { get; private set; }
        public ScreenSet Set { get; private set; }
        public ItemList Items { get; private set; }
        /// <summary>A locked screen does not go back on B.</summary>
        public bool Locked;
        public Screen PreviousScreen { get; internal set; }

        private SoundEffect m_selection_sound, m_use_sound;

        public Screen(GameModule module, ScreenSet set)
        {
            ParentModule = module;
            Set = set;
            Items = new ItemList(this);
        }

        public virtual void Initialize() { }

        public virtual void LoadResources()
        {
            foreach (Item i in Items) i.LoadResources(ParentModule.Content);
            Items.Loaded = true;
        }

        /// <summary>Called by ChangeScreen before Activate: selection back to the first item.</summary>
        public virtual void Reset() { Items.Select(-1); }

        /// <summary>Called when the screen is shown: reselects the selection (or the first selectable item).</summary>
        public virtual void Activate()
        {
            int index = Items.SelectedIndex >= 0 ? Items.SelectedIndex : Items.NextSelectable(-1, 1);
            Items.Select(index);
        }

        public virtual void Update(float elapsed) { }

        public virtual void HandleInput(PlayerInput inputState)
        {
            if (Items.Count > 0)
            {
                int step = 0;
                if (inputState.DPad.Up.IsNewlyPressed || inputState.StickLeft.IsNewlyMovedUp) step = -1;
                else if (inputState.DPad.Down.IsNewlyPressed || inputState.StickLeft.IsNewlyMovedDown) step = 1;
                if (step != 0)
                {
                    int next = Items.NextSelectable(Items.SelectedIndex < 0 ? (step > 0 ? -1 : 0) : Items.SelectedIndex, step);
                    if (next >= 0 && next != Items.SelectedIndex)
                    {
                        Items.Select(next);
                        Play(m_selection_sound);
                    }
                }

                Item selected = Items.SelectedItem;
                if (selected != null)
                {
                    if (inputState.ButtonA.IsNewlyPressed)
                    {
                        if (selected.Enabled) Play(m_use_sound);
                        selected.Use();
                    }
                    else selected.HandleInput(inputState);
                }
            }

            if (!Locked && PreviousScreen != null && Set.ActiveScreen == this && inputState.ButtonB.IsNewlyPressed)
            {
                Set.PlayBackSound();
                Set.ChangeScreen(PreviousScreen.GetType(), false, false);
            }
        }

        public virtual void Draw()
        {
            foreach (Item i in Items) i.Draw(ParentModule.SpriteBatch);
        }

        public void LoadSelectionChangedSound(string path) { m_selection_sound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Menu, path); }
        public void LoadUseSound(string path) { m_use_sound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Menu, path); }

        private static void Play(SoundEffect sound) { if (sound != null) sound.Play(); }
    }

    /// <summary>A group of screens of which the active ones update and draw; the last active one takes input.</summary>
    public abstract class ScreenSet
    {
        public GameModule ParentModule { get; private set; }
        public List<Screen> ActiveScreens = new List<Screen>();
        public TransitionEffectEnum TransitionEffect = TransitionEffectEnum.NoEffect;
        private readonly List<Screen> m_screens = new List<Screen>();
        private SoundEffect m_back_sound;
        /// <summary>Set by ChangeScreen until the next Update: a screen shown this frame takes input from the next.</summary>
        private bool m_changed;

        public ScreenSet(GameModule module)
        {
            ParentModule = module;
            SetupScreens();
            foreach (Screen s in ActiveScreens) s.Activate();
        }

        public abstract void SetupScreens();

        internal Screen ActiveScreen { get { return ActiveScreens.Count > 0 ? ActiveScreens[ActiveScreens.Count - 1] : null; } }

        /// <summary>Adds a screen: it initializes and loads its resources at once.</summary>
        public void AddScreen(Screen screen)
        {
            m_screens.Add(screen);
            screen.Initialize();
            screen.LoadResources();
        }

        public Screen GetScreen(Type type) { return m_screens.Find(s => s.GetType() == type); }

        /// <summary>
        /// Shows the screen of the given type in place of the active ones; with remember the current screen
        /// becomes its PreviousScreen; with reset its Reset runs before Activate.
        /// </summary>
        public void ChangeScreen(Type type, bool remember = true, bool reset = true)
        {
            Screen target = GetScreen(type);
            if (target == null) return;
            Screen current = ActiveScreen;
            if (remember && current != target) target.PreviousScreen = current;
            ActiveScreens.Clear();
            ActiveScreens.Add(target);
            m_changed = true;
            if (reset) target.Reset();
            target.Activate();
        }

        public void LoadBackSound(string path) { m_back_sound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Menu, path); }
        internal void PlayBackSound() { if (m_back_sound != null) m_back_sound.Play(); }

        public virtual void Update(float elapsed)
        {
            m_changed = false;
            foreach (Screen s in ActiveScreens.ToArray()) s.Update(elapsed);
        }

        /// <summary>Input goes to the last active screen, not while a message box waits for an answer.</summary>
        public virtual void HandleInput(PlayerInput inputState)
        {
            if (MessageBox.IsVisible || ActiveScreen == null || m_changed) return;
            ActiveScreen.HandleInput(inputState);
        }

        public virtual void Draw()
        {
            foreach (Screen s in ActiveScreens.ToArray()) s.Draw();
        }
    }
}
