/*
 * A pulsing light that follows its parent sprite's collision-rect centre and shrinks away after
 * the parent is destroyed. The factories build a 512 or 256 pixel circle sprite, set the target
 * radius and register the light with the level. OnDestroy spawns a hidden helper sprite whose
 * FadeOutLight animator cuts the radius by 10 per update. At zero, the helper removes the light
 * from its controller and destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.LightSystem.LightSources
{
	public class DestructibleLight : PulseLight
	{
		public static DestructibleLight CreateBig(Level level, int targetRadius)
		{
			var lightGlow = new TextureSprite(level.sprites, "spr_big_light_circle", 512, 512);
			lightGlow.LoadTexture();
			lightGlow.setOriginMiddle();
			var light = new DestructibleLight(level, lightGlow, level.darknessControl);
			light.SetTargetRadius(targetRadius);
			MovementCreator.RegisterLightSource(light, level);
			return light;
		}

		public static DestructibleLight CreateDefault(Level level, int targetRadius)
		{
			var lightGlow = new TextureSprite(level.sprites, "spr_light_circle", 256, 256);
			lightGlow.LoadTexture();
			lightGlow.setOriginMiddle();
			var light = new DestructibleLight(level, lightGlow, level.darknessControl);
			light.SetTargetRadius(targetRadius);
			MovementCreator.RegisterLightSource(light, level);
			return light;
		}


		private Owlboy.LightMovements.DarknessControlMovement controller;
		private bool destroyedOnce;

		public DestructibleLight(Level level, TextureSprite self) : this(level, self, level.darknessControl)
		{
		}

		public DestructibleLight(Level level, TextureSprite self, Owlboy.LightMovements.DarknessControlMovement controller) : base(level, self, false)
		{
			this.controller = controller;
		}

		public override void Update(Sprite parent)
		{
			// Does not call the base Update. It only moves the light to the parent's
			// collision-rect centre while active.
			if (!active) return;
			self.X = parent.collisionRect.Center.X;
			self.Y = parent.collisionRect.Center.Y;
		}

		public void Remove()
		{
			// Unregisters from the controller given at construction, which is
			// level.darknessControl unless another was passed.
			controller.RemoveLightSource(this);
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);

			// Repeated OnDestroy calls spawn no further fade-out helpers.
			if (!destroyedOnce)
			{
				TextureSprite sprFadeOut = TextureSprite.CreateSprite(level, "white", 32, 32, parent.X, parent.Y, parent.Layer, true);
				sprFadeOut.Visible = false;
				sprFadeOut.AddAnimator(new FadeOutLight(level, sprFadeOut, this));
				destroyedOnce = true;
			}
		}

		class FadeOutLight : SpriteAnimator
		{
			private DestructibleLight lightSource;

			public FadeOutLight(Level level, TextureSprite self, DestructibleLight lightSource) : base(level, self)
			{
				this.lightSource = lightSource;
			}

			public override void Update(Sprite parent)
			{
				// For example, radius 75 drops to 65, 55 and so on down to 5, then to -5. On that
				// 8th update it is clamped to 0, and the light and helper are removed.
				if (lightSource.radius > 0f)
				{
					lightSource.radius -= 10f;
					if (lightSource.radius <= 0f)
					{
						lightSource.radius = 0f;
						lightSource.Remove();
						self.destroy();
					}
				}
			}
		}
	}
}
