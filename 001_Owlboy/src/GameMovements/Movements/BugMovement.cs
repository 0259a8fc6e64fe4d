/*
 * A red bug sits on a hang vine and takes off once that vine's animator becomes active. Before
 * take-off it plays an occasional wing animation on a randomised countdown. After take-off it
 * moves on its own velocity, drifting upward while its sideways speed bleeds away. It destroys
 * itself once the camera no longer reports it as close within view. The vine is looked up by name
 * in the level's enemy list, so the vine must be registered before a bug is built.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// bugs popping out of hang vines
	/// </summary>
	public class BugMovement : SpriteAnimator
	{
		TextureSpriteAnimator anims;

		HangVine hangVine;
		bool flying;
		Vector2 velocity;

		Vector2 pos;

		int wingCooldown;

		public BugMovement(Level level, TextureSprite self, string hangVineName)
		: base(level, self)
		{
			// Three 23x20 strips feed the three animations set up below; animation 1 plays now and
			// then while the bug waits, and animation 2 starts at take-off.
			var tex = new List<string>()
			{
					"Enemies\\Bugs\\spr_BugRed_23x20_strip6",
					"Enemies\\Bugs\\sprBugRedWing_23x20_strip3",
					"Enemies\\Bugs\\sprBugRedGlow_23x20_strip3"
			};
			self.SetNewTexture(23, 20, tex);
			self.SpriteRenderer.loadTexture();

			anims = new TextureSpriteAnimator(_spriteHandler, 3);
			anims.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "");
			anims.setAnimationDetails(1, 3, 6, 1, 0.12f, 0, "");
			anims.setAnimationDetails(2, 3, 6, 1, 0.12f, 0, "");
			anims.active = true;
			self.AddAnimator(anims);

			// The lookup uses hangVineName, so a HangVine with that spriteID must already be in
			// enemyList.
			Sprite matchingHangVine = level.enemyList[hangVineName];
			hangVine = matchingHangVine.GetAnimator<HangVine>();

			pos = new Vector2(self.X, self.Y);

			// The first wing flap comes after 60 updates plus a random offset; later gaps use a
			// base of 120.
			wingCooldown = (int)(60 + Utility.Random(60));
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (active)
			{
				if (!flying)
				{
					// The vine's animator becomes active when it dangles, sways or burns, and any
					// of these sends the bug flying.
					if (hangVine.anims.active)
					{
						flying = true;
						anims.setAnimation(2, false, 0);
						float v = 1 + GameInfo.random.Next(2);
						// An unflipped bug flies toward negative X; a flipped one flies toward
						// positive X, at speed 1 plus a random step.
						if (parent.flipped == SpriteEffects.None)
						{
							v = -v;
						}
						velocity = new Vector2(v, 0);
					}

					wingCooldown--;
					if (wingCooldown <= 0)
					{
						anims.setAnimation(1, false, 0);
						wingCooldown = (int)(120 + Utility.Random(60));
					}
				}
				else
				{
					// Upward speed grows by 0.025 per update until it passes -3, which takes about
					// 120 updates from rest.
					if (velocity.Y > -3)
					{
						velocity.Y -= 0.025f;
					}
					// Horizontal speed moves 0.01 toward zero per update, so a start speed of 2
					// fades over about 200 updates.
					if (velocity.X > 0)
					{
						velocity.X -= 0.01f;
					}
					if (velocity.X < 0)
					{
						velocity.X += 0.01f;
					}
					pos += velocity;
					self.SetPosition(pos);
					if (!level.cam.IsCloseWithinView(self.X, self.Y))
					{
						self.destroy();
					}
				}
			}
		}
	}
}
