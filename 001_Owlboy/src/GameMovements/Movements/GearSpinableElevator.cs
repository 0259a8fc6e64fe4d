/*
 * A gear that raises a named elevator when hit by the hero's spin attack. Each accepted hit calls
 * Rise on the ElevatorPirateship animator of the npc named in args[0], which is resolved when
 * content loads. A new hit is accepted only after the previous 7-update flash has run out. Update
 * does not decay its own spin: it sets the gear's animation speed from the elevator's vertical
 * velocity, so the gear turns and clicks only while the elevator moves.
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
public class GearSpinableElevator : BaseEnemyMovement
{
	public GearSpinableElevator(Level level, TextureSprite self, string[] args) : base(level, self)
	{
		health = 3;
		knockBackAmount = 0.01f;
		anim = new TextureSpriteAnimatorReversed(level, self, 1);
		anim.setAnimationDetails(0, 4, -1, 0, 0f, -1, "", 0, null);
		self.AddAnimator(anim);
		elevatorName = args[0];
		self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
		self.Shader.LoadEffect();
	}

	public override void LoadAdditionalContent()
	{
		// Both bulletDamage and Update dereference elevatorMove, so this lookup must run before
		// the first hit or active update.
		elevatorMove = level.npcList[elevatorName].GetAnimator<ElevatorPirateship>();
		base.LoadAdditionalContent();
	}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		// flashDelay doubles as a cooldown here: it is 7 right after a hit and must count back to
		// 0 before another spin attack registers.
		if (bullet.bulletType == BulletType.HeroSpinAttack && flashDelay <= 0)
		{
			SetShakeAmount(0f, 2f, true);
			flashDelay = 7;
			CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 360f, 3, 8, null, 99999, -1f);
			AudioManager.PlaySound("GearSpinnableElevatorSpun", "sndHit", 0f);
			elevatorMove.Rise();
		}
		base.bulletDamage(bullet, parent, damage, isProjectile, null);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			flashDelay = Utility.StepTowards(flashDelay, 1, 0);
			self.TexRenderer.SetUseEffect(flashDelay > 0);
			float velocityY = elevatorMove.VelocityY;
			// The elevator's velocity is negated and scaled by 0.2. Example: -2 gives 0.4 and 2
			// gives -0.4, and the sign goes straight to the reversed animator.
			animSpeed = -(velocityY * 0.2f);
			anim.setAnimationSpeed(0, animSpeed);
			if (Utility.Abs(velocityY) > 0f)
			{
				float pitch = animSpeed * 2f;
				if (level.ticks % 12U == 0U)
				{
					AudioManager.PlaySoundPitched("GearSpinnableElevatorTick", "click", pitch, -6f, true);
				}
			}
		}
		base.Update(parent);
	}

	private ElevatorPirateship elevatorMove;

	private string elevatorName;

	private TextureSpriteAnimatorReversed anim;

	private float animSpeed;
}
}
