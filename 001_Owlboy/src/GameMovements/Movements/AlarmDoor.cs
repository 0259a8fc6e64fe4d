/*
 * Runs a door that swaps between passable and solid. Opening removes the door's first defined
 * rectangle from level collision and plays animation 0. Closing first hurts every shootable sprite
 * overlapping the door with a zero-damage "crush", then adds the rectangle back as collision that
 * pushes characters aside, and plays animation 1. Update watches for a set frame in each animation
 * to play a slam sound and shake the camera, but only while the door is in view. Callers can also
 * stack partial open amounts: the door opens once the total reaches 1 and closes whenever it falls
 * below 1.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
	public class AlarmDoor : SpriteAnimator
	{
		readonly TextureSpriteAnimator anims;
		float openFactor;

		public AlarmDoor(Level level, TextureSprite self) : this(level, self, new[] { "" })
		{
		}

		public AlarmDoor(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			movementType = "SecurityDoor";
			// Strip 0 is the opening animation with 10 frames and strip 1 is the closing one with
			// 11; the DefineAnimation calls and the switch in Update rely on this order.
			self.SetNewTexture(@"Levels\DungeonPirate\DoorAlarm\", 55, 157,
				new[] { "sprDoorAlarmOpen_55x157_strip10", "spr_DoorAlarmClose_55x157_strip11" });
			self.LoadTexture();
			self.UpdateOffscreen = true;
			self.CreateAnimations(level, 2);
			self.DefineAnimation(10, 0, 0, 0.08f, -1, "", null);
			self.DefineAnimation(11, 0, 0, 0.08f, -1, "", null);
			self.Animator.setAnimation(0);
			anims = self.Animator;

			// Only an argument of exactly "false" starts the door closed; any other value, or no
			// argument, starts it open.
			if(args.Length > 0 && !Utility.IsNull(args[0]))
			{
				if(args[0] == "false")
					CloseWithoutAlarm();
				else
					Open();
			}
			else
				Open();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(active == false)
				return;

			switch(anims.CurrentAnimation)
			{
				// Opening
				case 0:
					// The sound and camera shake fire once, on the tick the opening animation
					// reaches frame 7; a door out of view stays silent.
					if(anims.ChangedFrameTo(7) && self.IsInsideView(level))
					{
						AudioManager.PlaySound("alarmDoorOpen", "sndBoulderLand");
						level.cam.SetWildShake(16, 0.5f, 3);
					}

					break;
				// Closing
				case 1:
					if(anims.ChangedFrameTo(5) && self.IsInsideView(level))
					{
						AudioManager.PlaySound("alarmDoorClose", "sndBoulderLand");
						level.cam.SetWildShake(16, 0.5f, 3);						
					}
					break;
			}
		}

		/// <summary>
		/// Every call that leaves the total at 1 or more calls Open again. For example, adding 0.5
		/// twice reaches 1 and opens the door.
		/// </summary>
		public void AddOpenFactor(float factor)
		{
			openFactor += factor;

			if(openFactor >= 1)
				Open();
		}

		/// <summary>
		/// Every call that leaves the total below 1 closes the door again, including its crush
		/// pass. For example, from 1, removing 0.5 leaves 0.5 and closes it.
		/// </summary>
		public void RemoveOpenFactor(float factor)
		{
			openFactor -= factor;

			if(openFactor < 1)
				CloseWithoutAlarm();
		}

		public void Open()
		{
			//open the door
			OpenWithoutAlarm();
		}

		public void Close()
		{
			CloseWithoutAlarm();
		}

		public void CloseWithoutAlarm()
		{
			//crush the close sprites
			if(level.enemySearcher != null)
			{
				// The searcher gives a rough nearby set, so each sprite is checked again against
				// the exact door rectangle before it is crushed.
				FastClearList<Sprite> eList = level.enemySearcher.GetCloseSprites(self.RealDestRect);
				foreach(var item in eList)
				{
					if(item.collisionRect.Intersects(self.RealDestRect))
					{
						var eOption = item.TryGetAnimator<IShootable>();
						if(eOption.HasValue)
						{
							var e = eOption.Value;
							e.HurtEnemy(0, "crush", this);
						}
					}
				}
			}

			//adds a collision
			Rectangle rect = self.definedRectangles[0];
			Rad radAngle = Parse.AsRad(self.angle);
			// An angle within 0.1 radians of 0 or 180 degrees pushes characters horizontally; any
			// other angle, such as 90, pushes them vertically.
			bool revShifting = radAngle.CloseTo(new Rad(0f), .1f) || radAngle.CloseTo(Rad.FromDeg(180), .1f);
			level.col.AddCollisionsAndMoveCharacters(rect, revShifting ? Shift.Horizontal : Shift.Vertical);
			self.Animator.PlayAnimation(1);
		}

		public void OpenWithoutAlarm()
		{
			// This removes the same rectangle that CloseWithoutAlarm adds, so open and close stay
			// paired on definedRectangles[0].
			level.col.RemoveCollisionArea(self.definedRectangles[0]);
			self.Animator.setAnimation(0);
			self.Animator.active = true;
		}
	}
}
