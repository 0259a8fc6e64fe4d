/*
 * Makes a tint area that moves with its sprite. The constructor replaces the sprite's defined
 * rectangles with a single tint rectangle and attaches a TintAreaMovement that reads them. Each
 * active frame re-places that rectangle at its original offset from the sprite, so the area's
 * overlap test follows the sprite.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using Owlboy.Screens;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.Movements
{
    public class TintSourceMovement : SpriteAnimator
    {
        Rectangle tintRect;
        Vector2 offset;
        float startVolume;
        public TintSourceMovement(Level level, TextureSprite self, float red, float green, float blue, string soundName, float startVolume, string[] layerNames, Rectangle tintRect, float tintPerStep)
            : base(level, self)
        {
            this.tintRect = tintRect;
            // The attached tint area checks the sprite's whole rectangle list, so this list must
            // hold only the moving rectangle at index 0.
            self.definedRectangles = new List<Rectangle>();
            self.definedRectangles.Add(tintRect);
            // The 2 given here is replaced right after by the caller's tintPerStep.
            TintAreaMovement anim = new TintAreaMovement(level, self, red, green, blue, 2, soundName, startVolume, layerNames);
            anim.SetTintPerStep(tintPerStep);
            self.AddAnimator(anim);
            // Offset of the rectangle's corner from the sprite, taken from their positions at
            // construction.
            this.offset = new Vector2(tintRect.X - self.X, tintRect.Y - self.Y);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                this.tintRect.X = (int)(this.self.X + offset.X);
                this.tintRect.Y = (int)(this.self.Y + offset.Y);
                self.definedRectangles[0] = tintRect;
            }
            base.Update(parent);
        }
    }
}
