/*
 * Blue fruit the hero can carry, throw or eat. The constructor sets carry offsets and a 16x21
 * collision box, and leaves gravity off; Update turns gravity on only after the fruit is picked
 * up.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class FruitBlue : PickUpFruit
	{
		public FruitBlue(Level level, TextureSprite self, Arguments args) : base(level, self, 0, -24, -8)
		{
            AdjustAngleOnGrab = true;

            CarryOffsetX = 2;
            CarryOffsetY = -24;
            ResizeCollisions = true;
            hero = level.hero;
            grav.active = false;
            self.SetCollisionDefinition(-8, -8, 16, 21);
            grav.RecalculateDetectors(self, 0);
            grav.ShadowRender = level.shadowRender;
            IsThrowable = true;
            SpeedMax = 8f;
            level.AddToPickupList(self);
		}

		public override void LoadAdditionalContent()
		{
			hero = level.hero;
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active) {
				if (IsHeroPickedUp) {
					level.guiUpdater.SetSpecialActionTooltip("consume");
				}
				if (isPickedUp) {
					grav.active = true;
				}
			}
		}
		/// <summary>
		/// Eating heals 20 and passes 20 to the health display. It then spawns a pickup effect
		/// above the hero, empties the hero's hands, destroys the fruit and returns false.
		/// </summary>
		public override bool SpecialAction()
		{
            AudioManager.PlaySound("FruitBlueHealOtus", "sndOtusHeal");

            level.CurrentPlayerInfo.HealBy(20);
            level.guiRender.setHealth(20);

            level.effects.CreateItemPickupEffect(hero.X, hero.CenterY - 16);

			level.heroMove.RemoveCarriedItem();

			self.destroy();
			return false;
		}
	}
}
