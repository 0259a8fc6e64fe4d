/*
 * A gear that starts level events when hit by the hero's spin attack. A hit only counts once the
 * gear's spin speed has decayed to 0.3 or less. It resets the speed to 0.5, flashes, shakes, emits
 * steam, plays a sound and starts an event. Update then slows the spin by 0.01 per update and
 * plays a pitched click every 12 ticks while the gear turns. When a second event name is given and
 * the gear sits unrotated, the attacker's facing picks between the two events.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
public class GearSpinable : BaseEnemyMovement
{
	public GearSpinable(Level level, TextureSprite self, string[] args) : base(level, self)
	{
		health = 3;
		knockBackAmount = 0f;
		anim = new TextureSpriteAnimatorReversed(level, self, 1);
		anim.setAnimationDetails(0, 4, -1, 0, 0f, -1, "", 0, null);
		self.AddAnimator(anim);
		event1 = args[0];
		// Each event name given in args is registered with the level at construction, so
		// StartEvent can fire it later.
		LevelCreator.AddEvent(level, event1);
		if (args.Length > 1)
		{
			event2 = args[1];
			LevelCreator.AddEvent(level, event2);
		}
		self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
		self.Shader.LoadEffect();
	}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		// Example: after a hit sets the speed to 0.5, it falls by 0.01 per update, so the next
		// spin attack is accepted about 20 updates later.
		if (bullet.bulletType == BulletType.HeroSpinAttack && animSpeed <= 0.3f)
		{
			SetShakeAmount(0f, 2f, true);
			flashDelay = 7;
			CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 360f, 3, 8, null, 99999, -1f);
			AudioManager.PlaySound("GearSpinnableHit", "sndHit", 0f);
			// Direction only matters at an angle of exactly 0 degrees. A flipped attacker starts
			// event1, otherwise event2. A rotated gear always starts event1.
			if (Geometry.ToDegrees(self.angle) == 0f)
			{
				if (!Utility.IsNull(event2))
				{
					StartEvent(bullet.self.IsFlipped ? event1 : event2);
				}
				else
				{
					StartEvent(event1);
				}
			}
			else
			{
				StartEvent(event1);
			}
			animSpeed = 0.5f;
			anim.setAnimationSpeed(0, animSpeed);
		}
		base.bulletDamage(bullet, parent, damage, isProjectile, null);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			// flashDelay counts down by one per update, and the white shader is on while it is
			// positive, giving a 7-update flash per hit.
			flashDelay = Utility.StepTowards(flashDelay, 1, 0);
			self.TexRenderer.SetUseEffect(flashDelay > 0);
			if (animSpeed > 0f)
			{
				animSpeed = Utility.StepTowards(animSpeed, 0.01f, 0f);
				anim.setAnimationSpeed(0, animSpeed);
				// Pitch is twice the speed, so a fresh 0.5 spin clicks at pitch 1 and drops toward
				// 0 as the gear slows.
				float pitch = animSpeed * 2f;
				if (level.ticks % 12U == 0U)
				{
					AudioManager.PlaySoundPitched("GearSpinnableTick", "click", pitch, -6f, true);
				}
			}
		}
		base.Update(parent);
	}

	private string event1;

	private string event2;

	private TextureSpriteAnimatorReversed anim;

	private float animSpeed;
}
}
