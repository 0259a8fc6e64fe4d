/*
 * Red fruit the hero can carry, throw or eat. Init adds an 11-frame landing strip and centres the
 * origin, shifting Y by the same amount. It also gives the 8-frame loop a random start frame
 * through Utility.Randomize(8). Update shows the landing animation once a picked-up fruit rests
 * un-thrown, and SpecialAction eats it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
	public class FruitRed : PickUpItem
	{
        /// <summary>
        /// Set on first pickup. It moves the fruit to the hero's layer once and enables the landing
        /// animation afterwards.
        /// </summary>
        private bool hasBeenPickedUp = false;

        public FruitRed(Level level, TextureSprite self) : base(level, self, null, 0, -24, -8)
        {
            Init();
		}

		public FruitRed(Level level, TextureSprite self, Gravity grav) : base(level, self, grav, 0, -24, -8)
		{
            Init();
		}

        void Init()
        {
            self.AddTextures(level, "Pickups\\RedFruit\\", new string[] { "land_strip11" });

            ResizeCollisions = true;
            float tempOriginY = self.origin.Y;
            grav.active = false;
            self.setOriginMiddle();
            self.SetCollisionDefinition(-8, -8, 16, 24);
            grav.RecalculateDetectors(self, 0);
            grav.ShadowRender = level.shadowRender;
            IsThrowable = true;
            SpeedMax = 8f;
            AdjustAngleOnGrab = true;
            self.Y += (int)self.origin.Y - (int)tempOriginY;

            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(8, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(11, -1, 3, 0.12f, -1, "");
            self.Animator.CurrentFrame = Utility.Randomize(8);
        }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active) {
				if (IsHeroPickedUp) {
					// Mouse players see throw on the right button and consume on the left.
					// Otherwise consume sits on RT and throw on LT.
					if (Input.mouseControl) {
						level.guiUpdater.SetTooltipRight("throw", "mouseRight");
						level.guiUpdater.SetTooltipLeft("consume", "mouseLeft");
                    }else{
                        level.guiUpdater.SetTooltipRight("consume", "RT");
                        level.guiUpdater.SetTooltipLeft("throw", "LT");
                    }
				}
				if (isPickedUp) {
					if (!hasBeenPickedUp) {
						hasBeenPickedUp = true;
						self.Layer = level.heroMove.self.Layer;
					}
					grav.active = true;
					self.Animator.setAnimation(0);
                    return;
				}
				else if (hasBeenPickedUp && !EnemyThrown && !PlayerThrown) {
                    // Resting after a pickup: landing animation and upright angle.
                    self.Animator.setAnimation(1);
					self.angle = 0f;
                }
				else {
                    self.Animator.setAnimation(0);
                }

			}
		}
		/// <summary>
		/// Heals 20, passes 20 to the health display and shows a pickup effect above the hero. It
		/// then empties the hero's hands, destroys the fruit and returns false.
		/// </summary>
		public override bool SpecialAction()
		{
            AudioManager.PlaySound("FruitRedOtusHeal", "sndOtusHeal");

            level.CurrentPlayerInfo.HealBy(20);
            level.guiRender.setHealth(20);
            level.effects.CreateItemPickupEffect(hero.X, hero.CenterY - 16);

			level.heroMove.RemoveCarriedItem();

			self.destroy();
			return false;
		}
	}
}
