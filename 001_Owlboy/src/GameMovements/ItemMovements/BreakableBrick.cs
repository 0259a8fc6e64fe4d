/*
 * A brick that shatters when a Kernelle bullet overlaps it. Each Update scans every bullet in the
 * level, compares the first texture name case-insensitively, and on a match marks that bullet
 * destroyed and calls Break. Break spawns dust, a burst of white pixel particles and four falling
 * rock pieces, then destroys the brick. Break is public, so other code can shatter the brick
 * directly.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System;

namespace Owlboy.GameMovements.ItemMovements
{
    public class BreakableBrick : SpriteAnimator
    {
        public BreakableBrick(Level level, TextureSprite self) :
                base(level, self)
        {
            // Depth follows -Y, so a brick with a larger Y gets a smaller zOrder.
            self.zOrder = -self.Y;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            foreach (var s in level.bulletList.Values)
            {
				TextureSprite bullet = (TextureSprite)s;
				// A null entry in the bullet list passes the cast above and is skipped here.
				if (bullet != null)
                {
					if (bullet.collisionRect.Intersects(self.collisionRect))
					{
						var tr = bullet.TexRenderer;
						string file = tr.textureName[0];

						// Both sides are upper-cased with the invariant culture, so the path
						// matches regardless of letter case.
						if (file.ToUpperInvariant() == "Bullets\\sprBulletKernelle_31x16_strip6".ToUpperInvariant())
						{
							var bulletAnim = bullet.GetAnimator<BulletMovement>();
							bulletAnim.Destroyed = true;
							Break();
						}
					}
                }
            }
        }

		public void Break()
		{
			level.effects.CreateDustEffect(self.X, self.Y, 20, level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
			List<Color> colors = new List<Color> { new Color(255, 255, 255) };
			new PixelParticleEffect(level, self.X, self.Y, 0) { Amount = 20, Angle = 0, Colors = colors, Friction = 0.05f, MinSpeed = 2, MaxSpeed = 4, OffsetAngle = 360 };
			CreateRockParticles();
			self.destroy();
		}

		private void CreateRockParticles()
		{
			// i runs -2, -1, 0, 1, giving four rocks. Their upward force -3 + |i| is -1, -2, -3,
			// -2, and the horizontal value i + 0.5 is -1.5, -0.5, 0.5, 1.5, so the pieces spread
			// to both sides.
			for (int i = -2; i < 2; ++i)
			{
				var sprite = new TextureSprite(_spriteHandler, "levels\\level1\\block-small", 15, 14);
				sprite.SpriteRenderer.loadTexture();
				sprite.DestinationRect = new Rectangle(0, 0, 15, 14);
				sprite.setOriginBottom();
				sprite.collisionDefinition = new Rectangle(-7, -14, 15, 14);
				// Every piece starts at the centre of the brick's collision rectangle.
				sprite.X = self.collisionRect.X + self.collisionRect.Width / 2;
				sprite.Y = self.collisionRect.Y + self.collisionRect.Height / 2;
				Gravity grav;
				sprite.AddAnimator(grav = MovementCreator.CreateGravityMovement(_spriteHandler, sprite, level.collisions, null));
				grav.force = -3 + Math.Abs(i);
				BrickParticleMovement brickParticle = new BrickParticleMovement(_spriteHandler, grav, sprite.X, i + 0.5f);
				sprite.AddAnimator(brickParticle);
				// Each piece gets a random starting rotation between 0 and Pi radians.
				sprite.angle = (float)GameInfo.random.NextDouble() * MathHelper.Pi;
				sprite.AddToLayer(level);
			}
		}
	}
}
