/*
 * Each tick, raises the volume cap of the machinenoise1 sound area from -16 toward 0 in steps of
 * 0.2. It also eases the shared Floaty.BobMultiplier toward TargetBobMultiplier by Step.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class AegoliusPlugManager : SpriteAnimator
	{
		private AudioDistanceArea sound;

		public float Step = 0.02f;
		public float TargetBobMultiplier = 1.0f;
		public float TargetMaxVolume = -16.0f;

		private float maxVolume = -16.0f;

		public AegoliusPlugManager(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// Update uses this reference on every tick, so this lookup has to run before the first
			// Update.
			sound = level.GetAnimator<AudioDistanceArea>("machinenoise1");
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Starting from -16, the cap reaches 0 after 80 ticks and then stays there.
			maxVolume = Utility.StepTowards(maxVolume, 0.2f, 0);
			sound.SetMaxVolume(maxVolume);
			Floaty.BobMultiplier = Utility.StepTowards(Floaty.BobMultiplier, Step, TargetBobMultiplier);
		}
	}
}
