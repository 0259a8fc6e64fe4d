// Stand-in for FNA's game loop types (Microsoft.Xna.Framework: Game, GameTime, components, window,
// graphics device manager; FNA is served by no registry here). There is no window or renderer:
// Run() initialises, loads content, then calls Update and Draw at the fixed time step until Exit().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public TimeSpan TotalGameTime { get; set; }
        public TimeSpan ElapsedGameTime { get; set; }
        public bool IsRunningSlowly { get; set; }

        public GameTime() { }

        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// A second service of the same type replaces the first here; FNA's container throws an
        /// ArgumentException instead.
        /// </summary>
        public void AddService(Type type, object provider) { services[type] = provider; }

        public object GetService(Type type)
        {
            object provider;
            return services.TryGetValue(type, out provider) ? provider : null;
        }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public virtual void Initialize() { }

        public virtual void Update(GameTime gameTime) { }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool disposing) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        private bool initialized;

        public bool Visible { get; set; }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public DrawableGameComponent(Game game) : base(game)
        {
            Visible = true;
        }

        public override void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                LoadContent();
            }
        }

        public virtual void Draw(GameTime gameTime) { }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        protected override void Dispose(bool disposing)
        {
            UnloadContent();
        }
    }

    public class GameComponentCollection : List<IGameComponent>
    {
        internal Game Owner;

        public new void Add(IGameComponent component)
        {
            base.Add(component);
            if (Owner != null && Owner.initialized)
                component.Initialize();
        }
    }

    public class GameWindow
    {
        /// <summary>
        /// This is always zero here, since there is no window; in FNA it is the native window
        /// handle.
        /// </summary>
        public IntPtr Handle { get { return IntPtr.Zero; } }
        public Rectangle ClientBounds { get; set; }
        public string Title { get; set; }
        public bool AllowUserResizing { get; set; }
        public bool IsBorderlessEXT { get; set; }
        public event EventHandler<EventArgs> ClientSizeChanged;

        internal void OnClientSizeChanged()
        {
            if (ClientSizeChanged != null)
                ClientSizeChanged(this, EventArgs.Empty);
        }
    }

    public class Game : IDisposable
    {
        private bool exitRequested;
        internal bool initialized;
        internal GraphicsDeviceManager graphicsDeviceManager;

        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; private set; }
        public TimeSpan TargetElapsedTime { get; set; }
        public bool IsFixedTimeStep { get; set; }
        public bool IsMouseVisible { get; set; }
        public bool IsActive { get; internal set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; }
        }

        public event EventHandler<EventArgs> Exiting;

        public Game()
        {
            Components = new GameComponentCollection { Owner = this };
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Window = new GameWindow();
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            IsFixedTimeStep = true;
            IsActive = true;
        }

        public void Run()
        {
            if (graphicsDeviceManager != null)
                graphicsDeviceManager.CreateDevice();
            Input.GamePad.Unplug();
            Initialize();
            initialized = true;
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan total = TimeSpan.Zero;
            while (!exitRequested)
            {
                // Elapsed time is always TargetElapsedTime and IsRunningSlowly stays false, even
                // with IsFixedTimeStep off or when a frame overruns; FNA measures real time for a
                // variable step and, when behind on a fixed step, runs extra Updates and flags the
                // game as running slowly.
                GameTime gameTime = new GameTime(total, TargetElapsedTime);
                Input.Keyboard.NextUpdate();
                Update(gameTime);
                if (exitRequested)
                    break;
                Draw(gameTime);
                total += TargetElapsedTime;
                TimeSpan wait = total - clock.Elapsed;
                if (IsFixedTimeStep && wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
            OnExiting(this, EventArgs.Empty);
            UnloadContent();
        }

        public void Exit() { exitRequested = true; }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in Components.ToArray())
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (IGameComponent component in Components.ToArray())
            {
                GameComponent updateable = component as GameComponent;
                if (updateable != null && updateable.Enabled)
                    updateable.Update(gameTime);
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IGameComponent component in Components.ToArray())
            {
                DrawableGameComponent drawable = component as DrawableGameComponent;
                if (drawable != null && drawable.Visible)
                    drawable.Draw(gameTime);
            }
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
            if (Exiting != null)
                Exiting(sender, args);
        }

        public void Dispose()
        {
            foreach (IGameComponent component in Components.ToArray())
            {
                IDisposable disposable = component as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }
    }
}
