/*
 * An interactable projector whose event name comes from an optional first unnamed argument; when
 * that argument is absent, no event is registered or started. Its collision box covers the whole
 * drawn rectangle, made relative to its position.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	internal class Projector : BaseNPCMovement
	{
		private readonly Option<string> eventName;

		public Projector(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.eventName = args.UnnamedArgs.GetMaybe(0);

			self.CreateAnimations(level, 1);
			self.DefineAnimation(3, -1, 1, 0.07f, animName: "on");
			self.Animator.AddNamedFreezeFrame("off", 0, 0);

			self.SetCollisionDefinition(self.DestinationRect.WithOffset(-self.Pos));

			eventName.Try(AddEvent);
		}

		public override void Interact()
		{
			base.Interact();
			eventName.Try(StartEvent);
		}
	}
}
