/*
 * Drives a checkpoint owl that sits idle until the hero touches it, then spreads a pair of wings.
 * The constructor builds two hidden wing sprites beside the owl, each with its own shaker. Update
 * watches for the hero to overlap the owl's first defined rectangle while the owl's animator is
 * idle at animation 0, frame 0. It then starts the owl animation, plays a sound and shows the
 * wings. While the owl animates, a shared factor sweeps both wings from ±90 degrees to level. On
 * reaching 1 it flashes the screen, bursts particles and lets the wings follow their shakers from
 * then on.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class CheckpointOwlMovement : SpriteAnimator
    {
        #region Fields
        TextureSprite sprWingR;
        TextureSprite sprWingL;

        ShakerMovement shakeMoveR;
        ShakerMovement shakeMoveL;

        /// <summary>
        /// Progress of the wing sweep, from 0 (wings at ±90 degrees) to 1 (wings level). It is only
        /// raised, so the flash and particle burst at 1 fire just once.
        /// </summary>
        float factor;
        #endregion

        #region Constructor
        public CheckpointOwlMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1);
            self.DefineAnimation(5, 0, 0, .08f);

            self.zOrder = -100;

            var sprName = "Misc\\Checkpoint\\wing_39x27";
            sprWingR = TextureSprite.CreateSprite(level, sprName, 39, 27, self.X + 8, self.Y - 40, self.Layer, true);
            // The origin x of 45 lies outside the 39-pixel-wide frame, so rotating the wing swings
            // it around a pivot off its own edge rather than its centre.
            sprWingR.SetOrigin(45, 15);
            // One below the owl's zOrder, so the wings sort right next to the owl in draw order.
            sprWingR.zOrder = self.zOrder - 1;
            sprWingR.IsFlipped = true;
            sprWingR.Visible = false;
            sprWingR.angle = Geometry.Rad(90);

            shakeMoveR = new ShakerMovement(level, sprWingR);
            sprWingR.AddAnimator(shakeMoveR);

            sprWingL = TextureSprite.CreateSprite(level, sprName, 39, 27, self.X - 8, self.Y - 40, self.Layer, true);
            sprWingL.zOrder = self.zOrder - 1;
            sprWingL.Visible = false;
            sprWingL.SetOrigin(45, 15);
            sprWingL.angle = -Geometry.Rad(90);

            shakeMoveL = new ShakerMovement(level, sprWingL);
            sprWingL.AddAnimator(shakeMoveL);
        }
        #endregion

        #region Overrides
        public override void Update(Sprite parent)
        {
            if (active)
            {
                // A running owl animation means the checkpoint was already triggered; the wing
                // sweep and then the shaking wings are handled here.
                if (self.Animator.active)
                {
                    if (factor < 1)
                    {
                        // During the first three quarters of the sweep the shake is set again on
                        // every update, keeping the wings trembling while they open.
                        if (factor < .75f)
                        {
                            shakeMoveL.SetShakeAmount(1, 1, true);
                            shakeMoveR.SetShakeAmount(1, 1, true);
                        }

                        factor = Utility.StepTowards(factor, 0.03f, 1);

                        // Linear sweep: at factor 0.5 the left wing sits at -45 degrees and the
                        // right at +45, and both reach 0 at factor 1.
                        sprWingL.angle = Tween.ByFunction(-Geometry.Rad(90), 0, factor, Tween.LinearTween);
                        sprWingR.angle = Tween.ByFunction(Geometry.Rad(90), 0, factor, Tween.LinearTween);

                        if (factor >= 1)
                        {
                            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
                            CreateParticles();
                            shakeMoveL.SetShakeAmount(-2, 2, false);
                            shakeMoveR.SetShakeAmount(-2, 2, false);
                        }

                    }
                    else
                    {
                        // After the sweep the wings mirror each other: a shake offset of 1 turns
                        // the left wing by +8 degrees and the right by -8.
                        sprWingL.angle = 0 + Geometry.Rad(shakeMoveL.ShakeX() * 8);
                        sprWingR.angle = 0 - Geometry.Rad(shakeMoveR.ShakeX() * 8);
                    }
                }
                else if (self.Animator.CurrentAnimation == 0 && self.Animator.CurrentFrame == 0)
                {
                    if (level.hero.Intersects(self.definedRectangles[0]))
                    {
                        self.Animator.active = true;
                        Owlboy.ScreenManagement.AudioManager.PlaySound("CheckPointOwlMovementCheck", "owlCheck", 6);
                        sprWingL.Visible = true;
                        sprWingR.Visible = true;

                        self.Animator.SetDelaySteps(40);
                    }
                }
            }

            base.Update(parent);
        }
        #endregion

        private void CreateParticles()
        {
            // Fifty particles spawn between 16 pixels left and right of the owl and up to 60
            // pixels above it.
            for (int i = 0; i < 50; i++)
            {
                TextureSprite particle = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2,
                    self.X + 16 - Utility.Randomize(32), self.Y - 60 + Utility.Randomize(60), self.Layer, true);

                var lightweight = new LightweightAnimator(level, particle, 13, .18f, false);
                // A random start frame keeps the particles from animating in step.
                lightweight.CurrentFrame = Utility.Randomize(13);
                particle.AddAnimator(lightweight);

                particle.SetScale(1 + Utility.Randomize(1));

                // Horizontal speed grows with distance from the owl's X, so the burst spreads
                // outward: a particle 10 pixels to the right starts at 2 per step, one 10 pixels
                // to the left at -2.
                float spread = (particle.X - self.X) / 5;

                var p = new ParticleMovement(level, particle)
                {
                    vspeed = -Utility.Randomize(1),
                    frictionX = .1f,
                    hspeed = spread,
                    gravity = -1.001f - Utility.Randomize(.02f),
                    vspeedMax = .5f + Utility.Randomize(1f),
                };
                particle.AddAnimator(p);
                particle.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.01f, particle));
            }
        }
    }
}
