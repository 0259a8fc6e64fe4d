/*
 * A breakable dream rock made of two sprites: an intact front that hides itself once the hero
 * touches it, and a loose piece that then appears and drifts away. The front finds its piece after
 * loading, using the npc key in its first argument, and Break swaps which of the two is visible.
 * The piece does nothing while hidden. Its first visible update plays a sound, spawns dust and
 * gives it an outward kick, and later updates ease that motion into a slow upward drift while it
 * spins.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    using NON = GamedevUtility.NonNull<SpriteList>;

    public class DreamRockFront : SpriteAnimator
    {
        DreamRockFrontPiece frontPiece;
        Arguments args;

        public DreamRockFront(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.args = args;
            level.AddToNpcList(self);
        }

        public override void LoadAdditionalContent()
        {
            // Resolved here rather than in the constructor so that every sprite has had the chance
            // to add itself to the npc list first; the entry named by args[0] is expected to carry
            // a DreamRockFrontPiece.
            frontPiece = level.npcList[args[0]].MustGetAnimator<DreamRockFrontPiece>();
            base.LoadAdditionalContent();
        }

        public void Break()
        {
            self.Visible = false;
            frontPiece.self.Visible = true;
        }

        public override void Update(Sprite parent)
        {
            // Only the first defined rectangle is the touch zone, and the check stops once the
            // front is hidden, so Break runs once per visibility.
            if (self.Visible && self.definedRectangles != null && level.hero.CollidesWith(self.definedRectangles[0]))
            {
                Break();
            }
            base.Update(parent);
        }
    }

    public class DreamRockFrontPiece : SpriteAnimator
    {
        bool isBroke;

        int flashDelay;

        float rotateSpeed;

        Vector2 pos;
        Vector2 velocity;

        Owlboy.ScreenManagement.Pool<ReuseSprite> pool;

        public DreamRockFrontPiece(Level level, TextureSprite self) : base(level, self)
        {
            // Fixed spin per update with a random sign, so pieces turn either way about half the
            // time.
            rotateSpeed = Geometry.Rad(0.1f);
            if (Utility.Randomize(100) < 50)
            {
                rotateSpeed = -rotateSpeed;
            }

            pool = Owlboy.ScreenManagement.Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 50, "Effects\\sprParticle1_2x2_strip13");

            self.Shader = new Shaders.FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            self.Visible = false;

            level.AddToNpcList(self);
        }

        public override void Update(Sprite parent)
        {
            if (!self.Visible)
            {
                return;
            }

            if (flashDelay > 0)
            {
                flashDelay--;
                self.UseEffect = flashDelay > 0;
            }

            // One-time setup on the first update in which the piece is visible, which is the
            // update after Break.
            if (!isBroke)
            {
                isBroke = true;

                AudioManager.PlayRandomSound("DreamRockBreakOff", 0, Utility.Randomize(0.5f), "dreamRock1", "dreamRock2", "dreamRock3");

                pos = self.Pos;
                self.setOriginMiddle();

                if (self.IsFlipped)
                {
                    velocity = new Vector2(-0.12f, -0.13f);
                }
                else
                {
                    velocity = new Vector2(0.12f, -0.13f);
                }

                // Set after the countdown check above, so the white flash shows on the next six
                // updates (6 down to 1) and switches off when the count reaches 0.
                flashDelay = 7;

                const int START_PARTICLES = 10;

                for (int i = 0; i < START_PARTICLES; ++i)
                {
                    pool.PlaceParticle(self.RealDestRect, (NON)self.Layer);
                }
            }

            // X eases by 0.001 per update toward 0 and Y toward -0.25, so starting from (0.12,
            // -0.13) the sideways drift stops and the rise speeds up to -0.25 after 120 updates.
            velocity.X = Utility.StepTowards(velocity.X, 0.001f, 0);
            velocity.Y = Utility.StepTowards(velocity.Y, 0.001f, -0.25f);
            pos += velocity;

            self.angle += rotateSpeed;

            self.SetPosition(pos);
        }
    }
}
