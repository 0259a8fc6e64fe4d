/*
 * Drives a relic podium's animations and their side effects. Partway through the opening animation
 * it triggers a push on the NPC registered as "Rasta". During the later part of the disappear
 * animation it throws small rock pieces that fall, bounce, spin and fade out.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class RelicPodium : SpriteAnimator
    {
        public RelicPodium(Level level, TextureSprite self) : base(level, self)
        {
            // Animation 0 is a one-frame idle, 1 is the nine-frame "open", 2 is the twelve-frame
            // "dissapear" and 3 is an eight-frame follow-up. The frame counts match the strip
            // counts in the texture names.
            self.AddTextures(level, "Misc\\RelicPodium\\", new string[]
            {
                "open_strip9", 
                "dissapearPart1_strip12",
                "dissapearPart2_strip8"
            });
            self.CreateAnimations(level, 4);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(9, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(12, 6, 9, 0.10f, 3, "dissapear");
            self.DefineAnimation(8, 0, 0, 0.10f, -1, "");
        }

        public override void Update(Sprite parent)
        {
            // The "Rasta" entry must exist in npcList when the open animation reaches frame 6,
            // because it is looked up by name at that point.
            if (this.self.Animator.CurrentAnimation == 1 && this.self.Animator.ChangedFrameTo(6))
            {
                var rastaAnim = level.npcList["Rasta"].GetAnimator<RastaPirateDungeon2Jungle>();
                rastaAnim.RelicForcePush();
            }
            if (this.self.Animator.CurrentAnimation == 2 && this.self.Animator.CurrentFrame >= 9)
            {
                // From frame 9 of the disappear animation, a piece spawns every fifth level tick.
                if (this.level.ticks % 5 == 0)
                {
                    int randPiece = 1 + Utility.Randomize(3);
                    var piece = TextureSprite.CreateSprite(this.level, "Effects\\RockWallPiece\\" + randPiece, 8, 7,
                        this.self.X + 8 - Utility.Randomize(20), this.self.Y - (8 + Utility.Randomize(4)),
                        this.self.Layer);
                    piece.setOriginMiddle();
                    // The maximum z order keeps the pieces drawn over the rest of the podium's
                    // layer.
                    piece.zOrder = int.MaxValue;
                    float angle = Utility.ToRadians(-3 + Utility.Randomize(6));
                    float hspeed = 1f + Utility.Randomize(2f);
                    // Pieces spawned left of the podium's X are thrown left and the rest right, so
                    // the debris spreads outward.
                    if (piece.X < this.self.X)
                    {
                        hspeed = -(1f + Utility.Randomize(2f));
                    }
                    var particle = new ParticleMovement(this.level, piece, true,
                        hspeed, -(1f + Utility.Randomize(1f)), angle, 0.01f);
                    particle.bounceFromGround = true;
                    particle.grav.active = true;
                    particle.IgnoreObstacles = true;
                    particle.grav.PullDelay = particle.grav.MaxPull = 0.2f;
                    // Gravity's force starts from the particle's upward speed, so the initial toss
                    // carries into the fall. The detectors are recalculated for the piece once
                    // gravity is configured.
                    particle.grav.force = particle.vspeed;
                    particle.grav.FloatingPointPrecision = true;
                    particle.grav.Bounce = true;
                    particle.grav.RecalculateDetectors(piece, 0);
                    particle.rotateSpeed = -5f + Utility.Randomize(10f);
                    particle.frictionX = 0.02f;
                    particle.PlaySound = false;
                    piece.AddAnimator(particle);
                    // A second animator fades each piece and destroys it, so the spawned pieces do
                    // not pile up.
                    piece.AddAnimator(new FadeOutAndDestroy(this.level, piece, 0.01f, 30, false));
                }
            }
            base.Update(parent);
        }
    }
}
