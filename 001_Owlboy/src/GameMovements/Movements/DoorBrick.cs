/*
 * Stone door that moves between an 11-frame open animation and a one-frame closed animation,
 * keeping the level's collision in step. Open plays animation 1 forward, and Close plays it
 * backward from its last frame. Update watches both directions to add crash sounds and camera
 * shake. While the door is closed, the main rectangle blocks the way and the optional second and
 * third rectangles are cleared. Opening swaps them, and characters are pushed out of any area that
 * becomes solid.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using static Owlboy.ScreenManagement.AudioManager;

namespace Owlboy.GameMovements.Movements
{
	public class DoorBrick : SpriteAnimator
	{
		public DoorBrick(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			self.AddTextures(level, @"Levels\Dungeon1\DoorBrick\", "open_strip11");
			self.CreateAnimations(level, 2, true);
			self.DefineAnimation(1, "closed");
			self.DefineAnimation(11, "open");
			// args[0] must parse as a bool. With "true" the door starts closed unless the flag
			// named by args[1] is already in level.Flags, in which case it starts open. With
			// "false" it starts open.
			bool keepOpen = bool.Parse(args[0]);
			if (keepOpen)
			{
				if (args.Length > 1)
				{
					if (level.Flags.ContainsKey(args[1]))
					{
						RemoveCollisionArea();
						self.Animator.setAnimation(1, true, 10);
					}
					else
					{
						AddCollisionArea();
					}
				}
				else
				{
					AddCollisionArea();
				}
			}
			else
			{
				RemoveCollisionArea();
				self.Animator.setAnimation(1, true, 10);
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				// When the reversed animation 1 finishes, the close has played back to its start,
				// so the door switches to its closed animation 0.
				if (self.Animator.animationJustFinished && self.Animator.CurrentAnimation == 1 && self.Animator.Reversed)
				{
					self.Animator.setAnimation(0);
					PlaySound("DDoorOpenCrash", "rockBlam");
					level.cam.SetWildShake(5, .5f, 3);
				}
				// Frame 10 is the last of the 11 open frames.
				if (!self.Animator.Reversed && self.Animator.ChangedFrameTo(10))
				{
					PlaySound("DoorBrickClose", "sndDoorCloseBoulder");
					level.cam.SetWildShake(5 ,.5f, 3);
				}
			}
		}

		public void Open()
		{
			RemoveCollisionArea();
			self.Animator.setAnimation(1);
			self.Animator.Reversed = false;
			if (self.IsInsideView(level)) PlaySound("DoorDungeonOpen", "sndDoorOpen");
		}

		public void CloseInstant()
		{
			AddCollisionArea();
			self.Animator.setAnimation(0);
		}

		public void OpenInstant()
		{
			RemoveCollisionArea();
			self.Animator.setAnimation(1);
			// Jumps straight to the last open frame so no opening motion plays.
			self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
		}
		
		public void Close()
		{
			if (self.IsInsideView(level)) PlaySound("DoorDungeonClosed", "sndDoorCloseBoulder");
			AddCollisionArea();
			self.Animator.setAnimation(1);
			self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
			self.Animator.Reversed = true;
		}

		private void AddCollisionArea()
		{
			var other = self.definedRectangles[0];
			var addArea = GamedevUtility.Option.GetMaybe(self.definedRectangles, 1);
			var someArea = GamedevUtility.Option.GetMaybe(self.definedRectangles, 2);
			var shiftingAngle = new GamedevUtility.Rad(self.angle);
			// The shift is 0 for angles within 0.1 of 0 or 180 degrees and 1 otherwise. It is
			// passed to AddCollisionsAndMoveCharacters together with the rectangle.
			var shift = (Shift) ((shiftingAngle.CloseTo(new Rad(0f), 0.1f) || shiftingAngle.CloseTo(Rad.FromDeg(180), 0.1f)) ? 0 : 1);
			level.col.AddCollisionsAndMoveCharacters(other, shift, true);
			if(addArea.HasValue) level.col.RemoveCollisionArea(addArea.Value);
			if(someArea.HasValue) level.col.RemoveCollisionArea(someArea.Value);
		}

		private void RemoveCollisionArea()
		{
			var other = self.definedRectangles[0];
			var addArea = GamedevUtility.Option.GetMaybe(self.definedRectangles, 1);
			var someArea = GamedevUtility.Option.GetMaybe(self.definedRectangles, 2);
			level.col.RemoveCollisionArea(other);
			float w = MathHelper.WrapAngle(self.angle);
			var shift = (Shift) 
			(
				Utility.IsCloseTo(w, 0f) || Utility.IsCloseTo(w, Geometry.Rad(180))
				? 0
				: 1
			);

			// The optional side areas become solid only while the door is open.
			if(addArea.HasValue) level.col.AddCollisionsAndMoveCharacters(addArea.Value, shift, true);
			if(someArea.HasValue) level.col.AddCollisionsAndMoveCharacters(someArea.Value, shift, true);
		}
	}
}
