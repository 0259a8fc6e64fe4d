/*
 * Cutscene pirate that, while FireAtWill is set, switches from its idle animation into attacking
 * on each update and keeps its retaliation flag raised. Every shot also plays a randomly pitched
 * shotgun sound.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class AutoShootingCutscenePirate : CutscenePirate
	{
		public AutoShootingCutscenePirate(Level level, TextureSprite self) : base(level, self)
		{
		}

		public bool FireAtWill { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (FireAtWill)
			{
				if (self.Animator.AnimationPlaying == "idle")
				{
					CurrentState = State.Attacking;
				}
				// Raised on every update while FireAtWill holds, not only when the pirate was
				// idle.
				needsToRetaliate = true;
			}
		}

		protected override void Shoot()
		{
			base.Shoot();
			AudioManager.PlaySoundPitched("CutscenePirateShoot", "shotgun", 0.25f + Utility.Randomize(0.25f));
		}
	}
}
