// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): the module base
// class. Other parts of the module (players, entities, networking) are declared beside their areas.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Effects;

namespace DreamscapeEngine.Game
{
    public abstract partial class GameModule
    {
        public DreamscapeGame ParentGame { get; private set; }
        public ResourceManager Content { get { return ParentGame.ResourceManager; } }
        public SpriteBatch SpriteBatch { get { return ParentGame.SpriteBatch; } }
        public TaskScheduler TaskScheduler { get; private set; }
        public Animator Animator { get; private set; }
        public EffectManager EffectManager { get; private set; }
        public SoundManager SoundManager { get; private set; } = new SoundManager();
        public SplitScreenRenderManager RenderManager { get; set; }
        public DreamscapeEngine.Physics.PhysicsSimulator PhysicsSimulator { get; set; }
        public float TimeScale { get; set; } = 1.0f;

        private bool m_paused, m_loading;
        public virtual bool IsGamePaused { get { return m_paused; } protected set { m_paused = value; } }
        public virtual bool IsLoadingActive { get { return m_loading; } set { m_loading = value; } }

        public GameModule(IDreamscapeGame game)
        {
            ParentGame = (DreamscapeGame)game;
            TaskScheduler = new TaskScheduler();
            Animator = new Animator();
            EffectManager = new EffectManager(this);
        }

        /// <summary>Set when an invitation to a session is accepted; the stand-in's sessions send none.</summary>
        protected bool AcceptedInvitePending;

        public virtual void InitializePhysics() { }
        public virtual void LoadGame() { }
        public virtual void UnloadGame() { }
        /// <summary>The size of the loaded level.</summary>
        public abstract Vector2 GetWorldSize();

        /// <summary>One frame: input and the engine's services, then the module's own update.</summary>
        internal void Step(float elapsed)
        {
            UpdateInput(elapsed);
            NetworkManager.Update();
            Update(elapsed);
        }

        /// <summary>Tasks and animations run even while the game is paused (fades and overlays use them).</summary>
        public virtual void Update(float elapsed)
        {
            TaskScheduler.Update(elapsed);
            Animator.Update(elapsed);
            SoundManager.Update();
            if (!IsGamePaused) EffectManager.Update(elapsed);
        }

        public virtual void Draw()
        {
            SpriteBatch.Begin();
            MessageBox.Draw(SpriteBatch);
            SpriteBatch.End();
        }
    }
}
