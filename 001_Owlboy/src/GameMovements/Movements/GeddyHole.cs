/*
 * Plays a hole-digging sequence on its sprite from three textures: two 16-frame strips and a
 * one-frame finished image, each defined as its own animation. StartDigging starts animation 0.
 * Update adds one-shot sounds on chosen frames and holds the animation for 60 updates on frames 10
 * and 12. When animation 2 finishes, it hides the sprite 5 updates later and drops the npc named
 * "Mechanic" onto the ground beside the hole, playing its animation 0.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
public class GeddyHole : SpriteAnimator
{
	public GeddyHole(Level level, TextureSprite self) : base(level, self)
	{
		self.SetNewTexture("Levels\\DungeonVellie\\", 84, 57, new string[]
		{
			"spr_GeddyHolePart1_84x57_strip16",
			"spr_GeddyHolePart2_84x57_strip16",
			"sprGeddyHoleFinished"
		});
		self.CreateAnimations(level, 3, false, null);
		self.DefineAnimation(16, 0, 0, 0.16f, 1, "", null);
		self.DefineAnimation(16, 0, 0, 0.16f, 2, "", null);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			// hideDelay is set only when animation 2 finishes. It counts down and then makes the
			// sprite invisible.
			if (hideDelay > 0)
			{
				hideDelay--;
				if (hideDelay <= 0)
				{
					self.Visible = false;
				}
			}
			// During a hold, the animator stays disabled. When the hold ends, it is re-enabled and
			// pushed one frame forward by hand, moving it off frame 10 or 12 so the switch below
			// does not start the same hold again. Example: frame 10, 60 updates paused, then frame
			// 11.
			if (animationDelay > 0)
			{
				animationDelay--;
				self.Animator.active = false;
				if (animationDelay <= 0)
				{
					self.Animator.active = true;
					self.Animator.CurrentFrame++;
				}
			}
			// The switch is skipped while a hold is counting down, so sound and hold decisions are
			// made only while the animation is running.
			if (self.Animator.CurrentAnimation == 0 && animationDelay <= 0)
			{
				switch (self.Animator.CurrentFrame)
				{
				case 1:
				case 5:
					// soundPlayed makes each cue fire once per visit to its frame, however many
					// updates the frame lasts.
					if (!soundPlayed)
					{
						AudioManager.stopSound("sndBarbDust");
						AudioManager.PlaySound("GeddyHoleDig", "sndBarbDust", 0f);
						soundPlayed = true;
					}
					break;
				case 10:
				case 12:
					animationDelay = 60;
					break;
				case 13:
					if (!soundPlayed)
					{
						AudioManager.PlaySound("GeddyHoleDig2", "sndSand", 0f);
						soundPlayed = true;
					}
					break;
				default:
					soundPlayed = false;
					break;
				}
				// The default case clears the flag, but frames 10 and 12 do not, so this also
				// clears it for those frames and for every frame other than 1, 5 and 13.
				if (self.Animator.CurrentFrame != 1 && self.Animator.CurrentFrame != 5 && self.Animator.CurrentFrame != 13)
				{
					soundPlayed = false;
				}
			}
			if (self.Animator.CurrentAnimation == 1)
			{
				// The landing sound in animation 1 uses the same one-shot flag, which is cleared
				// on every other frame.
				if (self.Animator.CurrentFrame == 9)
				{
					if (!soundPlayed)
					{
						AudioManager.PlaySound("GeddyHoleLand", "sndOtusLand", 0f);
						soundPlayed = true;
					}
				}
				else
				{
					soundPlayed = false;
				}
			}
			if (self.Animator.animationJustFinished && self.Animator.CurrentAnimation == 2)
			{
				hideDelay = 5;
				Sprite sprite = level.npcList["Mechanic"];
				sprite.X = self.X + 10;
				sprite.Y = self.Y + 5;
				Gravity gravity = sprite.GetAnimator<Gravity>();
				// Moves the Mechanic down one pixel at a time until its Gravity reports ground
				// below, so it starts out standing on the floor.
				while (!gravity.CheckBottom(null))
				{
					sprite.Y++;
				}
				sprite.GetAnimator<TextureSpriteAnimator>().PlayAnimation(0);
			}
		}
		base.Update(parent);
	}

	public void StartDigging()
	{
		self.Animator.active = true;
		// Restarts animation 0 from frame 0 with the animator switched on.
		self.Animator.setAnimation(0, true, 0);
	}

	private bool soundPlayed;

	private int animationDelay;

	private int hideDelay;
}
}
