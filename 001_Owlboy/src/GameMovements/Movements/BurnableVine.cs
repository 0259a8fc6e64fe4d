/*
 * A vine obstacle that a fire bullet burns away. A fire hit while the idle animation plays starts
 * the burn animation, removes the vine's collision area and burns every connected vine. A non-fire
 * hit only shakes it. During the first ten burn frames there are sounds and red flashes, with a
 * dust burst at frame ten. Destroy is passed as the burn animation's callback. Connected vines
 * come as names in the level arguments and are resolved in LoadAdditionalContent.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
	public class BurnableVine : BaseEnemyMovement
	{
		public List<String> connectedVineNames;
		public List<BurnableVine> connectedVines;

		public BurnableVine(Level level, TextureSprite self) : base(level, self)
		{
			knockBackAmount = 0;
			KnockOutHero = false;
			self.CreateAnimations(level, 2, true);

			// The texture name picks the burn strip and idle frame count; any texture without
			// spr_vine1 gets the vine2 set.
			if(self.Texture.Contains("spr_vine1"))
			{
				self.AddTextures(level, @"Levels\Dungeon1\Vines\", "vine1Burn_strip17");
				self.DefineAnimation(8, -1, 0, 0.12f, -1, "idle");
				self.DefineAnimation(17, 0, 0, 0.12f, -1, "burn", Destroy);
			}
			else
			{
				self.AddTextures(level, @"Levels\Dungeon1\Vines\","vine2Burn_strip14");
				self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
				self.DefineAnimation(14, 0, 0, 0.12f, -1, "burn", Destroy);	
			}
			// The first defined rectangle becomes a solid collision area, and Burn and HurtEnemy
			// remove that same rectangle.
			if (self.definedRectangles != null)
				level.col.AddCollisionArea(self.definedRectangles[0]);
		}

		/// <summary>
		/// Each argument names another vine's spriteID; the names are only stored here and are
		/// looked up in the enemy list in LoadAdditionalContent.
		/// </summary>
		public BurnableVine(Level level, TextureSprite self, Arguments args) : this(level, self)
		{
			connectedVines = new List<BurnableVine>();
			connectedVineNames = new List<string>();
			foreach (String argument in args)
			{
				this.connectedVineNames.Add(argument);

			}
		}

		public override void LoadAdditionalContent()
		{
			// Vines created without arguments leave both lists null, so this lookup is skipped.
			if (connectedVineNames != null)
			{
				foreach (String argument in connectedVineNames)
				{
					connectedVines.Add(level.enemyList[argument].MustGetAnimator<BurnableVine>());
				}
			}
			if (level.obstacleList.ContainsKey(this.self.spriteID))
				throw new ArgumentException(String.Format("Remove vine with spriteID: {0} from obstacleList in MapEditor. \nRemember to add definedRect or connect to other vines.", this.self.spriteID)); 
			base.LoadAdditionalContent();
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// A hit only does something while the idle animation (0) plays; the base handler runs
			// in every case.
			if (self.Animator.CurrentAnimation == 0)
			{
				if (bullet.fireDamage > 0)
				{
					bool collideCheck = self.collisionRect.Intersects(bullet.self.collisionRect);

					if (collideCheck)
					{
						Burn();

						if (connectedVines != null)
						{
							foreach (BurnableVine vine in connectedVines)
							{
								vine.Burn();
							}
						}
					}
				}
				else
				{
					// Hits without fire damage shake the vine and play a sound but never burn it.
					SetShakeAmount(2, 0, true);
					AudioManager.PlaySound("BurnableVineShake", "jumpHard");
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			// The Guardian1 action destroys the vine outright, with ten small explosions at random
			// points inside its collision rectangle. It skips the burn animation and reports the
			// hit as handled.
			if (action == "Guardian1")
			{
				for (int i = 0; i < 10;i++)
				{
					int randomPosX = self.collisionRect.X + Utility.Randomize(self.collisionRect.Width);
					int randomPosY = self.collisionRect.Y + Utility.Randomize(self.collisionRect.Height);

					Vector2 effectPos = new Vector2(randomPosX, randomPosY);

					level.effects.CreateSmallExplosion(effectPos, self.Layer);
				}

				if (self.definedRectangles != null)
					level.col.RemoveCollisionArea(self.definedRectangles[0]);

				self.destroy();

				if (self.definedRectangles != null)
					level.col.RemoveCollisionArea(self.definedRectangles[0]);
				
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}

		public void Burn()
		{
			// Animation 1 is the burn strip; Update watches for it to drive the sound, flash and
			// dust.
			self.Animator.setAnimation(1);
			if (self.definedRectangles != null)
				level.col.RemoveCollisionArea(self.definedRectangles[0]);
			// Levels without this layer leave the burning vine on its current layer.
			if (level.layerDictionary.ContainsKey("aboveDarknessLayer"))
			{
				SpriteList lyr = level.layerDictionary["aboveDarknessLayer"];
				self.Layer = lyr;
			}
		}

		void Destroy()
		{
			// Clearing active makes Update skip the burn effects from here on.
			this.active = false;
			self.destroy();
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				if (self.Animator.CurrentAnimation == 1)
				{
					if (self.Animator.CurrentFrame < 10)
					{
						// On every tenth tick during frames 0 to 9, the burning sound plays along
						// with a red screen flash.
						if (level.ticks % 10 == 0)
						{
							AudioManager.PlaySound("BurnableVineBurning", "kickoff");
							level.MainGameFrame.SetScreenFlashEffect(Color.Red, .25f, .025f);
						}

					}

					// When the animation reaches frame 10, fifteen dust particles burst from the
					// vine's position in random directions, speeds and scales.
					if (self.Animator.ChangedFrameTo(10))
					{
						for (int i = 0; i < 15; i++)
						{
							Rad angle = new Rad(Geometry.Rad(Utility.Randomize(360f)));
							float randomSpeed = 8 + Utility.Randomize(16f);
							float randomScale = .25f + Utility.Randomize(1.25f);
							level.effects.CreateDustEffectInDirection(self.X, self.Y, angle, randomSpeed, randomScale, level.spriteLayer, -.05f, .75f, 1f, .05f);
						}

						AudioManager.PlaySound("BurnableVineUnknownSound", "impact");
					}
				}
			}
			base.Update(parent);
		}
	}
}
