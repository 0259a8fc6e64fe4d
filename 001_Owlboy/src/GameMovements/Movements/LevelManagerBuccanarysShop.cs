/*
 * Keeps SewingStation and CloakInspect in the scene but unseen and inert: Visible stays true while
 * Alpha 0 makes them transparent and canTalk false blocks talking to them.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerBuccanarysShop : LevelManager
    {
        public LevelManagerBuccanarysShop(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            GetSprite("SewingStation").Visible = true;
            GetSprite("SewingStation").Alpha = 0;
            GetSprite("SewingStation").canTalk = false;

            GetSprite("CloakInspect").Visible = true;
            GetSprite("CloakInspect").Alpha = 0;
            GetSprite("CloakInspect").canTalk = false;
        }
    }
}
