// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): the game host
// and the module base class that runs one game's states.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Game;

namespace DreamscapeEngine
{
    public interface IDreamscapeGame
    {
        GraphicsDevice GraphicsDevice { get; }
        SpriteBatch SpriteBatch { get; }
        ResourceManager ResourceManager { get; }
        float TotalElapsedGameTime { get; }
    }

    /// <summary>The XNA game that owns graphics, the sprite batch and the resources, and runs the active module.</summary>
    public class DreamscapeGame : Microsoft.Xna.Framework.Game, IDreamscapeGame
    {
        public GraphicsDeviceManager Graphics { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
        public float TotalElapsedGameTime { get; private set; }
        public GameModule ActiveModule { get; private set; }

        public DreamscapeGame()
        {
            Graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1280, PreferredBackBufferHeight = 720 };
            Content.RootDirectory = System.IO.Path.Combine(AppContext.BaseDirectory, "Content");
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            ResourceManager = new ResourceManager(Services, Content.RootDirectory);
        }

        public void SetActiveGame(GameModule module)
        {
            if (ActiveModule != null) ActiveModule.UnloadGame();
            ActiveModule = module;
            module.InitializePhysics();
            module.LoadGame();
        }

        protected override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            TotalElapsedGameTime += elapsed;
            if (ActiveModule != null) ActiveModule.Step(elapsed);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            if (ActiveModule != null) ActiveModule.Draw();
            base.Draw(gameTime);
        }

        protected override void UnloadContent()
        {
            if (ActiveModule != null) ActiveModule.UnloadGame();
            ActiveModule = null;
        }
    }
}
