/*
 * Scales a named sprite gradually toward a target factor of its source size, moving the factor by
 * 0.01 each update. createEvent derives the starting factor and direction and signals finish at
 * once, so the queue does not wait for the scaling.
 */
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
    public class ScaleSpriteEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;
        private Sprite target;

        private int originalWidth;
        private int originalHeight;
        private float scale;
        private float step;
        private bool isGreater;

        public ScaleSpriteEvent(EventQueue thisQueue, string spriteName, float scale) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.scale = scale;
        }

        public override void createEvent()
        {
            base.createEvent();
            target = thisQueue.GetSprite(this.spriteName);

            TextureSpriteRenderer render = target.SpriteRenderer as TextureSpriteRenderer;
            // Without a TextureSpriteRenderer both source sizes are 0, so every width and height
            // written afterwards is 0.
            if (render == null)
            {
                originalHeight = 0;
                originalWidth = 0;
            }
            else
            {
                originalHeight = render.SourceRect.Height;
                originalWidth = render.SourceRect.Width;
            }
            // step starts as source width over drawn width, e.g. 16 / 32 = 0.5; isGreater picks
            // the direction toward scale.
            step = (float)originalWidth / target.DestinationRect.Width;
            isGreater = step > scale;
            this.onFinish(this, new EventFinishedArgs());
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Each update moves step 0.01 toward scale and clamps on overshoot; from 0.5 toward 1
            // that takes about 50 updates.
            if (isGreater)
            {
                step -= 0.01f;
                if (step < scale)
                {
                    step = scale;
                    destroy();
                }
            }
            else
            {
                step += 0.01f;
                if (step > scale)
                {
                    step = scale;
                    destroy();
                }
            }
            // Sizes are source size times step, truncated: 16 × 0.75 gives 12.
            target.SetDestinationRectWidth((int)(this.originalWidth * step));
            target.SetDestinationRectHeight((int)(this.originalHeight * step));

            if (this.ShouldDelete)
            {
                target = null;
            }

            base.update(gameTime);
        }
    }
}
