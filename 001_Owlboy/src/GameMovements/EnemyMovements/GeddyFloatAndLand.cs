/*
 * Lets Geddy float down with the GunnerFloating motion plus 0.08 of gravity per update, until the
 * sprite's Gravity animator reports ground below. On landing it stops, levels the angle and resets
 * its origin, and calls HitWall(false) on the sprite's MechanicMovement. One frame later it
 * removes itself from the sprite. Both animators must already be on the sprite, as MustGetAnimator
 * requires.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GeddyFloatAndLand : GunnerFloating
    {
        readonly Gravity grav;
        readonly MechanicMovement geddyMove;

        public GeddyFloatAndLand(Level level, TextureSprite self)
            : base(level, self, new Vector2(47, 72), -Geometry.Rad(.5f))
        {
            grav = self.MustGetAnimator<Gravity>();
            geddyMove = self.MustGetAnimator<MechanicMovement>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            velocity.Y += 0.08f;

            //To see when he hits the ground
            if (grav.CheckBottom(null))
            {
                active = false;
                self.angle = 0;
                velocity = Vector2.Zero;
                ResetOrigin();
                Delay(1, Land);
                geddyMove.HitWall(false);
            }
        }

        void Land()
        {
            self.RemoveAnimator<GeddyFloatAndLand>();
        }
    }

}
