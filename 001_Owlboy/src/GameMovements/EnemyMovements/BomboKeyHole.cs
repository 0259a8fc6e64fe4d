/*
 * Makes a keyhole that the hero can examine while flying, and examining it starts the event named
 * in its first argument. InsertKey plays the insertion animation and then stops the keyhole from
 * being interacted with. Update waits until that animation finishes, counts down 60 more ticks,
 * then plays a click and switches to the turning animation. A keyhole whose "BomboKeyUsed" flag is
 * already 1 destroys itself when it is built.
 */
using Owlboy.ScreenManagement;
using System;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BomboKeyHole : BaseNPCMovement
	{
		private string eventOnInsert;
		private int nextAnimDelay;

		public BomboKeyHole(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			self.CreateAnimations(level, 4);
			self.DefineAnimation(1, -1, 0, 0.12f);
			self.DefineAnimation(4, 0, 0, 0.08f, -1, "insert");
			self.DefineAnimation(3, 0, 0, 0.08f);
			
			self.SetCollisionDefinition(-32, -16, 54, 100);

			eventOnInsert = args[0];
			IsFlyingInteraction = true;
			Tooltip = "examine";
			AddEvent(eventOnInsert);
			
			bool isInserted = level.Flags["BomboKeyUsed"] == 1;
			if (isInserted)
			{
				self.destroy();
			}

			level.AddToNpcList(self);
		}

		public void InsertKey()
		{
			// This runs once per insertion and arms the delay that Update counts down.
			AudioManager.PlaySound("insertBomboKey", "chaintimer01");
			self.Animator.setAnimation(1, true);
			nextAnimDelay = 60;
			IsInteractable = false;
		}

		public override void Interact()
		{
			StartEvent(eventOnInsert);
			base.Interact();
		}

		public override void Update(Sprite parent)
		{
			// Once animation 1 ends, the 60-tick delay starts counting. When it reaches zero,
			// setAnimation(2) changes the current animation, so this branch fires only once.
			if (self.Animator.CurrentAnimation == 1 && self.Animator.IsFinished)
			{
				nextAnimDelay--;
				if (nextAnimDelay <= 0)
				{
					AudioManager.PlaySound("turnBomboKey", "click");
					self.Animator.setAnimation(2);
				}
			}
			base.Update(parent);
		}
	}
}
