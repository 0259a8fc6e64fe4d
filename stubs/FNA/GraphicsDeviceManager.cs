// Stand-in for FNA's Microsoft.Xna.Framework.GraphicsDeviceManager (FNA is served by no registry
// here). It keeps the settings the game asks for and makes the device that draws no pixels.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }

        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            GraphicsDeviceInformation = information;
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        private readonly Game game;

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public bool IsFullScreen { get; set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsDeviceManager = this;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 480;
        }

        internal void CreateDevice()
        {
            if (GraphicsDevice != null)
                return;
            // Handlers of PreparingDeviceSettings see a zero-sized back buffer here, and
            // ApplyChanges then overwrites any size they set with the preferred one; FNA fills in
            // the preferred settings before raising the event.
            PresentationParameters parameters = new PresentationParameters();
            GraphicsDeviceInformation information = new GraphicsDeviceInformation { PresentationParameters = parameters };
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));
            GraphicsDevice = new GraphicsDevice(information.PresentationParameters);
            ApplyChanges();
        }

        public void ApplyChanges()
        {
            if (GraphicsDevice == null)
            {
                CreateDevice();
                return;
            }
            PresentationParameters parameters = GraphicsDevice.PresentationParameters;
            parameters.BackBufferWidth = PreferredBackBufferWidth;
            parameters.BackBufferHeight = PreferredBackBufferHeight;
            parameters.IsFullScreen = IsFullScreen;
            GraphicsDevice.Viewport = new Viewport(0, 0, PreferredBackBufferWidth, PreferredBackBufferHeight);
            game.Window.ClientBounds = new Rectangle(0, 0, PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        public void ToggleFullScreen()
        {
            IsFullScreen = !IsFullScreen;
            ApplyChanges();
        }
    }
}
