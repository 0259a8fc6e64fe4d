/*
 * Shows a video on a sprite by replacing the sprite's renderer with a nested renderer. That
 * renderer draws the current frame of a VideoPlayer over a black backdrop. The constructor reads
 * the video name and optional size from its arguments and starts playback at once. Play and Stop
 * resume and pause the same player, and Looping and IsFinished pass through to it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class Cinema : SpriteAnimator
    {
        private readonly CinemaRenderer renderer;
        
        public Cinema(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var videoName = args.Get<string>("videoName");
            Option<int> width = args.GetMaybe<int>("width");
            Option<int> height = args.GetMaybe<int>("height");

            // Width and Height are Option values, and absent ones stay empty.
            renderer = new CinemaRenderer(_spriteHandler, self, videoName) {Width = width, Height = height};
            self.SpriteRenderer = renderer;
            // Keeps the video advancing while the sprite is off screen.
            self.UpdateOffscreen = true;
            self.Visible = true;
            Play();
        }

        public bool Looping
        {
            get { return renderer.Looping; }
            set { renderer.Looping = value; }
        }

        public bool IsFinished
        {
            // A looping video never counts as finished, even while its player reports Stopped.
            get { return Looping == false && renderer.IsFinished; }
        }

        public void Play()
        {
            renderer.Play();
        }

        public void Stop()
        {
            renderer.Stop();
        }

        private class CinemaRenderer : TextureSpriteRenderer
        {
            private readonly TextureSprite self;
            private readonly VideoPlayer player;
            private readonly Texture2D white;

            public CinemaRenderer(SpriteHandler spriteHandler, TextureSprite self, string videoName) : base(spriteHandler)
            {
                this.self = self;
                this.white = TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle);
                var video = TextureHandler.GetVideo(videoName, spriteHandler.GameScreen.LoadHandle);
                // Play followed by Pause loads the video but holds it at the start until Cinema
                // calls Play.
                player = new VideoPlayer();
                player.Play(video);
                player.Pause();
                player.Volume = internalVolume;
            }

            private float internalVolume
            {
                // Volume is master times music volume. It is read again on every Play, so changed
                // options take effect.
                get { return GameInfo.Options.MasterVolume * GameInfo.Options.MusicVolume; }
            }

            public Option<int> Width { get; set; }

            public Option<int> Height { get; set; }

            public bool IsFinished
            {
                get { return player.State == MediaState.Stopped; }
            }

            public bool Looping
            {
                get { return player.IsLooped; }
                set { player.IsLooped = value; }
            }

            public void Play()
            {
                player.Volume = internalVolume;
                player.Resume();
            }

            public void Stop()
            {
                // Pauses instead of stopping, so the next Play continues from the same frame.
                player.Pause();
            }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                var texture = player.GetTexture();
                var width = Width.OrElse(texture.Width);
                var height = Height.OrElse(texture.Height);

                width = 640;
                height = 360;

                // The destination starts at the sprite's position. The source is the full video
                // frame, so the picture is scaled to the destination size.
                Rectangle clip = new Rectangle(self.X, self.Y, width, height);
                Rectangle source = new Rectangle(0, 0, texture.Width, texture.Height);
                Vector2 pivot = Vector2.Zero;

                if (texture.IsDisposed == false)
                {
                    // A 32 by 32 corner of the white texture, tinted black, fills an area reaching
                    // 100 pixels beyond each side of the video, behind it.
                    spriteBatch.Draw(white, clip.WithInflate(100, 100), new Rectangle(0, 0, 32, 32), Color.Black, self.angle, pivot, SpriteEffects.None, 0.0F);
                    spriteBatch.Draw(texture, clip, source, Color.White, self.angle, pivot, SpriteEffects.None, 0.0F);
                }
            }

            public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
            {
                // The tint is ignored, and the video always draws untinted.
                Draw(spriteBatch, parent);
            }

            ~CinemaRenderer()
            {
                // The player is stopped and disposed only when it is not already disposed and the
                // game is not closing.
                if (!player.IsDisposed && !GameInfo.ScreenManager.GameClosed)
                {
                    player.Stop();
                    player.Dispose();
                }
            }
        }
    }
}
