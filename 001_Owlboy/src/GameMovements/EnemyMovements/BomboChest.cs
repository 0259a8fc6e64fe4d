/*
 * Makes a chest that the hero can examine while flying, and examining it starts the event named in
 * its first argument. The constructor sets up the collision box and a frame animator that starts
 * paused. It also attaches a shaker to the sprite and registers the sprite in the level's NPC list
 * so that events can find it.
 */
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BomboChest : BaseNPCMovement
	{
		private string eventOnInspect;
		private ShakerMovement shakeMove;

		public BomboChest(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			// The collision box is 64 wide and 48 tall, and it sits above and centred on the
			// sprite's position.
			self.SetCollisionDefinition(-32, -48, 64, 48);
			// Animations 0 to 6 are defined here by index, and the named "close" animation goes at
			// index 7.
			TextureSpriteAnimator animator = new TextureSpriteAnimator(level.sprites, 8);
			animator.setAnimationDetails(0, 1, 0, 0, 0.12f);
			animator.setAnimationDetails(1, 2, 0, 0, 0.12f, 3);
			animator.setAnimationDetails(2, 4, 0, 0, 0.12f, 3);
			animator.setAnimationDetails(3, 3, 0, 0, 0.12f);
			animator.setAnimationDetails(4, 3, -1, 1, 0.12f);
			animator.setAnimationDetails(5, 1, -1, 0, 0.12f);
			animator.setAnimationDetails(6, 1, -1, 0, 0.12f);
			animator.setAnimation(0, true);
			// The animator starts inactive, so the chest keeps showing animation 0 until something
			// turns the animator on.
			animator.active = false;
			self.AddAnimator(animator);
			// "close" plays frames 2, 1 and 0 in that order.
			animator.AddAdvancedAnimation("close", 7, 0, 0, 0.12f, -1, 3, new int[] { 2, 1, 0 });
			self.Animator = animator;

			eventOnInspect = args[0];
			// The shaker is kept in a field and is not driven by any code shown here.
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			IsFlyingInteraction = true;
			Tooltip = "examine";
			AddEvent(eventOnInspect);
			level.AddToNpcList(self);
		}

		public override void Interact()
		{
			StartEvent(eventOnInspect);
			base.Interact();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
	}
}
