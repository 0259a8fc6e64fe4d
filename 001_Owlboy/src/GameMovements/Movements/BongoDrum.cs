using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    //Each bongo drum in HQ. We need to hit them in order shown by the sheet music
    //Acts as rectangle on the map that reacts with player collider, otherwise it's invisible and does nothing
    public class BongoDrum : SpriteAnimator
    {
        private Rectangle drumRectangle;
        private int _visibleCooldown;
        private readonly string sndBongoDrum;
        private readonly ManagerBombomanHouse manager;
        private readonly int drumIndex;

        /// <summary>
        /// Plays its sound and reports drumIndex to the manager each time the player lands on it.
        /// </summary>
        public BongoDrum(SpriteHandler sprHandler, TextureSprite self, Rectangle drumRectangle, string sndBongoDrum,
            ManagerBombomanHouse manager, int drumIndex) : base(sprHandler, self)
        {
            this.drumRectangle = drumRectangle;
            this.sndBongoDrum = sndBongoDrum;
            this.manager = manager;
            this.drumIndex = drumIndex;
            self.Visible = false;
            //Always draw behind player for jumping fx
            self.zOrder = int.MinValue; 
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            //if player hits drum, show drum sprite and play sounds
            if (self.Visible == false)
            {
                var pm = level.heroMove;
                // Only counts while the player moves downward, so jumping up through the drum does
                // nothing.
                if (pm.self.collisionRect.Intersects(drumRectangle) && pm.gravity.force > 0)
                {
                    // Flying is stopped first so the bounce applies as a normal jump.
                    if (pm.m_isFlying)
                        pm.Land();

                    pm.Jump(4f);
                    pm.animator.setAnimation("jumpUp", true, 0);

                    // Visible doubles as the hit lock: the drum cannot be hit again until it hides
                    // after 5 frames.
                    _visibleCooldown = 5;
                    self.Visible = true;
                    AudioManager.PlaySound("bongoDrum", sndBongoDrum);
                    manager.BeatDrum(drumIndex);
                }
            }

            //countdown until invisible again
            if (_visibleCooldown > 0)
            {
                _visibleCooldown--;
                if (_visibleCooldown <= 0)
                    self.Visible = false;
            }
        }
    }
}
