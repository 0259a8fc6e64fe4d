/*
 * A light that tracks the hero, centred 4 pixels above the hero's collision-rect centre. PowerUp
 * raises the target radius to 95 for a given number of updates and spawns glow particles every
 * tenth tick meanwhile. When the count runs out, the glow sound stops and the hero's effect shader
 * is cleared. The target radius then shrinks by 0.5 per update back to the original.
 */
using Owlboy.GameMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

namespace Owlboy.LightSystem.LightSources
{
	public class HeroLight : DestructibleLight
	{
		TextureSprite hero;

		int powerupCooldown = 0;

		int origMaxRadius;

		public HeroLight(Level level, TextureSprite self, TextureSprite hero, int origMaxRadius) : base(level, self, level.darknessControl)
		{
			this.hero = hero;
			this.origMaxRadius = origMaxRadius;
			this.SetRadiusIncludePulse(origMaxRadius);
			this.SetTargetRadius(origMaxRadius);
			self.setOriginMiddle();
		}

	    public override void Update(Sprite parent)
	    {
		    UpdatePulse();
		    UpdateDestRect();
		    
		    // The cooldown counts down one per update. Reaching zero ends the power-up's sound and
		    // shader exactly once.
		    if (powerupCooldown > 0)
		    {
			    powerupCooldown--;
			    if (powerupCooldown <= 0)
			    {
				    AudioManager.stopSound("otusGlow");
				    level.heroMove.SetEffectShader(null);
				}

			    if (level.ticks % 10 == 0)
			    {
				    var pos = self.Pos + Geometry.ToVector(Utility.Randomize(75),
					              Geometry.Rad(Utility.Randomize(360)));
				    var particle = level.CoinMaker.glowParticles.PlaceParticle(pos, level.spriteLayer);
			    }
			}
			else if (targetRadius > origMaxRadius)
			{
				// For example, shrinking from 95 back to an original 20 takes (95 - 20) / 0.5 =
				// 150 updates and lands exactly on 20.
				targetRadius -= 0.5f;
			}
			    
		    self.X = hero.collisionRect.Center.X;
		    self.Y = hero.collisionRect.Center.Y - 4;
	    }

	    /// <summary>
	    /// Calling this again during a power-up restarts the countdown at the new time.
	    /// </summary>
	    public void PowerUp(int time)
	    {
		    SetTargetRadius(95);
		    powerupCooldown = time;
	    }
	    
	    public static HeroLight CreateDefault(Level level, int targetRadius)
		{
			var lightGlow = new TextureSprite(level.sprites, "spr_light_circle", 256, 256);
			lightGlow.LoadTexture();
			lightGlow.setOriginMiddle();
			var light = new HeroLight(level, lightGlow, level.hero, targetRadius);
			light.SetTargetRadius(targetRadius);
			MovementCreator.RegisterLightSource(light, level);
			return light;
		}
	}
}
