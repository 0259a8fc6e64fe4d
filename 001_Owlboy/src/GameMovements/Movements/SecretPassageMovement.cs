/*
 * Opens a secret passage once enough progress builds up. Other code raises or lowers openFactor.
 * When it reaches 1 and no game event is running, the event named by the first argument starts
 * once, and the movement deactivates, which freezes the factor.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SecretPassageMovement : SpriteAnimator
	{
		private float openFactor;
		private string eventName;

		public SecretPassageMovement(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			eventName = args[0];
			LevelCreator.AddEvent(level, eventName);
			this.active = true;
		}

		public override void Update(Sprite parent)
		{
			if (active && openFactor >= 1f && level.gameEvents.isEmpty())
			{
				active = false;
				StartEvent(eventName);
			}
			base.Update(parent);
		}

		public void AddToOpenFactor(float openFactorToAdd)
		{
			if (active)
				this.openFactor += openFactorToAdd;
		}

		public void SubtractToOpenFactor(float openFactorToSubtract)
		{
			if (active)
				this.openFactor -= openFactorToSubtract;
		}
	}
}
