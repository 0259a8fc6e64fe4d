/*
 * A readable pedestal NPC. It defines open, close, noBook and bookLanded clips and joins the NPC
 * list with a 60-wide, 50-tall box set above its bottom origin. Every interaction starts the event
 * named by its first argument, with no state check.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	internal class Pedestal : BaseNPCMovement
	{
		private readonly string eventName;
		public Pedestal(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			MoveHelper.SafeSetOriginBottom(self);
			self.SetCollisionDefinition(-30, -50, 60, 50);

			eventName = args[0];

			self.CreateAnimations(level, 4);
			self.DefineAnimation(6, 0, 0, 0.12f, animName: "open");
			self.DefineAnimation(3, 0, 0, 0.12f, animName: "close");
			self.DefineAnimation(1, 0, 0, 0.12f, animName: "noBook");
			self.DefineAnimation(2, 0, 0, 0.12f, animName: "bookLanded");
			
			Tooltip = "read";
			IsInteractable = true;
			IsFlyingInteraction = false;

			AddEvent(eventName);
			level.AddToNpcList(self);

		}

		public override void Interact()
		{
			base.Interact();
			StartEvent(eventName);
		}
	}
}
