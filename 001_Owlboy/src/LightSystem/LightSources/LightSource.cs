/*
 * Base light type that holds a radius, a drawing offset and an on/off flag. It registers itself
 * with the level through MovementCreator and sizes its sprite's destination rectangle from the
 * radius. Subclasses change the radius in Update and then call UpdateDestRect. On destruction the
 * light is removed from the level's darkness control.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.LightSystem.LightSources
{
    public class LightSource : SpriteAnimator
    {
        public bool Activated { get; protected set; }

        protected float radius;
        protected Vector2 offset;

        public LightSource(Level level, TextureSprite self, bool registerLight = false, float radius = 0) : base(level, self)
        {
            Activated = true;
            this.radius = radius;

            offset = new Vector2(0, 0);

            if (registerLight)
                MovementCreator.RegisterLightSource(this, level);
        }

        public void SetOffset(int offsetX, int offsetY)
        {
            offset = new Vector2(offsetX, offsetY);
        }

        public Rectangle GetDestRect()
        {
            return self.DestinationRect;
        }

        public Vector2 GetOffset()
        {
            return offset;
        }

        public void SetRadius(float value)
        {
            radius = value;

            // Negative values are clamped to zero before the sprite is resized, so this path never
            // produces a negative size.
            if (radius < 0)
                radius = 0;

            UpdateDestRect();
        }

        public float GetRadius()
        {
            return radius;
        }

        public override void LoadAdditionalContent()
        {
            MovementCreator.RegisterLightSource(this, level);
            base.LoadAdditionalContent();
        }

        public void Deactivate()
        {
            Activated = false;
        }

        public void Activate()
        {
            Activated = true;
        }

        public virtual void UpdateDestRect()
        {
            TextureSpriteRenderer r = self.TexRenderer;
            float diameterPixels = radius * 2;

            // Example: a 64x32 source with radius 16 gives diameter 32 and mult 0.5, so the
            // rectangle becomes 32x16. The width comes out as the diameter, and the height keeps
            // the source's aspect ratio, truncated to int.
            float mult = diameterPixels / r.SourceRect.Width;

            if (active)
            {
                self.SetDestinationRectWidth((int)(r.SourceRect.Width * mult));
                self.SetDestinationRectHeight((int)(r.SourceRect.Height * mult));
            }
            else
            {
                // When the inherited active flag is off, the sprite is drawn at its source size
                // whatever the radius.
                self.SetDestinationRectWidth(r.SourceRect.Width);
                self.SetDestinationRectHeight(r.SourceRect.Height);
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            level.darknessControl.RemoveLightSource(this);
            base.OnDestroy(parent);
        }
    }
}
