/*
 * Animator for the fish sprite. It defines idle, talk and greet animations and attaches a shaker
 * that other code can trigger. GetCloak and PutUpCloak act on other NPCs that they look up in
 * level.npcList by key. If that key is absent they do nothing.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class FishBowl : SpriteAnimator
    {
        /// <summary>
        /// Public so PenguinStore.PlaceFish can shake the fish after moving it.
        /// </summary>
        public ShakerMovement shakeMove { get; private set; }

        public FishBowl(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 3, true);
            self.DefineAnimation(6, -1, 0, 0.12f, -1, "idle");
            self.DefineAnimation(12, -1, 0, 0.12f, -1, "talk");
            self.DefineAnimation(9, 0, 0, 0.12f, 0, "greet");

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }

        public void GetCloak()
        {
            if (level.npcList.ContainsKey("Spectre Cloak"))
            {
                var cloak = level.npcList["Spectre Cloak"];

                AudioManager.PlaySound("ItemGainedShow", "sndPickupItem3");

                level.effects.CreateItemPickupEffect(cloak.RealDestRect.Center.X, cloak.RealDestRect.Center.Y);

                // The cloak is only hidden, so it stays in the NPC list.
                cloak.Visible = false;
            }
        }

        public void PutUpCloak()
        {
            if (level.npcList.ContainsKey("Buccanary"))
            {
                var buccanary = level.npcList["Buccanary"];
                // The Buccanary NPC is expected to carry a BuccanaryShop animator, which shows the
                // cloak in the shop.
                var storeBucc = buccanary.MustGetAnimator<BuccanaryShop>();
                storeBucc.ShowSpectreCloak();
            }
        }
    }
}
