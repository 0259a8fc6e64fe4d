/*
 * Drives a bush that loops a 16-frame sway. When Shake is called and the bush's position is on
 * camera, it plays a rustle sound, runs the sway once at double speed and shakes. Shakes stronger
 * than 2 also scatter up to 20 leaf particles around the base of the bush. Update puts the slow
 * looping sway back once the one-shot run ends.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class TwigBush : BushBase
{
	public TwigBush(Level level, TextureSprite self)
		: base(level, self)
	{
		self.CreateAnimations(level, 1, active: true);
		self.DefineAnimation(16, -1, 0, 0.12f, -1, "");
		self.zOrder = 100000;
	}

	public override void Update(Sprite parent)
	{
		if (self.Animator.AnimationFinished)
		{
			// The fast one-shot sway started by Shake has ended, so the speed and looping values
			// from the constructor are restored.
			self.Animator.setAnimationSpeed(0, 0.12f);
			self.Animator.setAnimLoops(0, -1);
			self.Animator.setAnimation(0);
		}
		base.Update(parent);
	}

	public void Shake(int shakeAmount = 2)
	{
		if (!level.cam.ViewRect.Contains(self.Position))
		{
			return;
		}
		AudioManager.PlayRandomSound("bush1", new string[] { "bush2", "bush3", "bush4", "bush5" });
		self.Animator.setAnimationSpeed(0, 0.06f);
		self.Animator.setAnimLoops(0, 0);
		self.Animator.setAnimation(0);
		shakeMove.SetShakeAmount(shakeAmount, 0f, true);
		// The default amount of 2 stops here, so routine shakes make no leaves.
		if (shakeAmount <= 2)
		{
			return;
		}
		// Leaves start from the bottom centre of the bush. Each leaf is offset along its own
		// angle, and that angle is also passed to its BirdyFeather animator.
		int baseX = self.X + self.Width / 2;
		int baseY = self.Y + self.Height;
		Vector2 vector = new Vector2(baseX, baseY);
		for (int i = 0; i < 20; i++)
		{
			float angle = Utility.ToRadians(225 + Utility.Randomize(90));
			Vector2 leafPos = vector + Geometry.ToVector(Utility.Randomize(32f), angle);
			Option<ReuseSprite> option = leafParticles.PlaceParticle(leafPos, level.spriteLayer);
			if (option.HasValue)
			{
				BirdyFeather birdyFeather = option.Value.MustGetAnimator<BirdyFeather>();
				birdyFeather.SetAngle(angle);
			}
		}
	}
}
