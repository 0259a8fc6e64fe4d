/*
 * A gear linked to a named security door that opens only while the gear is kept spinning fast.
 * When content loads, it finds the door's SecurityDoor and TextureSpriteAnimator, freezes the door
 * on animation 0 and attaches a shaker to it. Each accepted spin attack sets the spin to 0.5,
 * which decays by 0.01 per update. While the spin is above 0.25, openFactor rises 0.005 per update
 * and steps the door through frames 2 to 6. At 1, the door plays its open animation, its collision
 * rectangle is removed and the optional completion event starts. Slower spinning lets openFactor
 * sink at half that rate, closing the door again.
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
public class GearSpinableSecurityDoor : BaseEnemyMovement
{
	public GearSpinableSecurityDoor(Level level, TextureSprite self, string[] args) : base(level, self)
	{
		health = 3;
		knockBackAmount = 0.1f;
		anim = new TextureSpriteAnimatorReversed(level, self, 1);
		anim.setAnimationDetails(0, 4, -1, 0, 0f, -1, "", 0, null);
		self.AddAnimator(anim);
		self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
		self.Shader.LoadEffect();
		secDoorName = args[0];
		// Frame 2 is the frame an openFactor of 0 maps to, so no opening sound plays until the
		// door actually advances.
		frameSecDoor = 2;
		if (args.Length > 1)
		{
			// args[1] is optional. When given, it is registered as an event and started once the
			// door fully opens.
			eventOnComplete = args[1];
			AddEvent(eventOnComplete);
		}
	}

	public override void LoadAdditionalContent()
	{
		TextureSprite doorSprite = level.npcList[secDoorName] as TextureSprite;
		secDoorMove = doorSprite.MustGetAnimator<SecurityDoor>();
		secDoorAnim = doorSprite.MustGetAnimator<TextureSpriteAnimator>();
		// With the door's animator stopped on animation 0, Update moves the door frame by frame
		// through CurrentFrame.
		secDoorAnim.setAnimation(0);
		secDoorAnim.active = false;
		doorShake = new ShakerMovement(level, doorSprite);
		doorSprite.AddAnimator(doorShake);
		base.LoadAdditionalContent();
	}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		// Accepts the hit only when the spin has slowed to 0.3 or less, roughly 20 updates after
		// the previous hit.
		if (bullet.bulletType == BulletType.HeroSpinAttack && animSpeed <= 0.3f)
		{
			SetShakeAmount(0f, 2f, true);
			flashDelay = 7;
			CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 360f, 3, 8, null, 99999, -1f);
			AudioManager.PlaySound("GearSpinnableSecurityDoorSpun", "sndHit", 0f);
			doorShake.SetShakeAmount(0f, 2f, true);
			animSpeed = 0.5f;
			anim.setAnimationSpeed(0, animSpeed);
		}
		base.bulletDamage(bullet, parent, damage, isProjectile, null);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			flashDelay = Utility.StepTowards(flashDelay, 1, 0);
			self.TexRenderer.SetUseEffect(flashDelay > 0);
			if (animSpeed > 0f)
			{
				animSpeed = Utility.StepTowards(animSpeed, 0.01f, 0f);
				anim.setAnimationSpeed(0, animSpeed);
				float pitch = animSpeed * 2f;
				if (level.ticks % 12U == 0U)
				{
					AudioManager.PlaySoundPitched("GearSpinnableSecurityDoorTick", "click", pitch, -6f, true);
				}
			}
			// Once openFactor reaches 1, this whole block is skipped from then on, so the door
			// stays open.
			if (openFactor < 1f)
			{
				// A hit keeps the spin above 0.25 for about 24 updates, which adds roughly 0.12 to
				// openFactor. Several well-timed hits are therefore needed to reach 1.
				if (animSpeed > 0.25f)
				{
					openFactor += 0.005f;
					if (openFactor >= 1f)
					{
						openFactor = 1f;
						// Restarts the door's animation 0 from frame 8 and removes the door's
						// first defined rectangle from the level's collision.
						secDoorAnim.setAnimation(0, true, 8);
						doorShake.SetShakeAmount(0f, 3f, true);
						level.col.RemoveCollisionArea(secDoorMove.self.definedRectangles[0]);
						AudioManager.PlaySound("GearSpinnableSecurityDoorOpened", "sndBoulderLandWeak", 0f);
						level.cam.SetWildShake(12, 0.5f, 3, null);
						if (Utility.IsNotNull(eventOnComplete))
						{
							StartEvent(eventOnComplete);
						}
					}
					else
					{
						// Example: an openFactor of 0.41 gives 2 + 2 = frame 4. The sound and
						// shake fire only when this integer changes, so once per frame step.
						int openingFrame = 2 + (int)(openFactor * 5f);
						if (frameSecDoor != openingFrame)
						{
							AudioManager.PlaySound("GearSpinnableSecurityDoorOpening", "break", 0f);
							frameSecDoor = openingFrame;
							secDoorAnim.CurrentFrame = openingFrame;
							doorShake.SetShakeAmount(0f, 3f, true);
						}
					}
				}
				else if (openFactor > 0f && frameSecDoor > 2)
				{
					// Closing runs at 0.0025 per update, half the opening rate. It stops once the
					// door is back on frame 2, leaving openFactor where it is, so the next spin
					// resumes from there.
					openFactor -= 0.0025f;
					openFactor = Utility.Clamp(openFactor, 0f, 1f);
					int closingFrame = 2 + (int)(openFactor * 5f);
					if (frameSecDoor != closingFrame)
					{
						AudioManager.PlaySound("GearSpinnableSecurityDoorClosing", "break", 0f);
						frameSecDoor = closingFrame;
						secDoorAnim.CurrentFrame = closingFrame;
						doorShake.SetShakeAmount(0f, 3f, true);
					}
					if (openFactor <= 0f)
					{
						// At 0, the door is set back to animation 0 at frame 2 with a heavier
						// shake, a landing sound and a camera shake.
						openFactor = 0f;
						doorShake.SetShakeAmount(0f, 5f, true);
						secDoorAnim.setAnimation(0, true, 2);
						AudioManager.PlaySound("GearSpinnableSecurityDoorClosed", "sndBoulderLandWeak", 0f);
						level.cam.SetWildShake(12, 0.25f, 3, null);
					}
				}
			}
		}
		base.Update(parent);
	}

	private TextureSpriteAnimatorReversed anim;

	private float animSpeed;

	private float openFactor;

	private string secDoorName;

	private SecurityDoor secDoorMove;

	private TextureSpriteAnimator secDoorAnim;

	private ShakerMovement doorShake;

	private int frameSecDoor;

	private string eventOnComplete;
}
}
