/*
 * A spiked barrier that bursts when either the Guardian NPC or the hero touches its check area. On
 * the first contact it hurts the hero if the hero is touching, switches on its solid-white shader
 * and pushes a StopTimeScreen. On each later tick it waits until that screen is gone, then
 * destroys itself and throws 20 rock and boulder particles. LoadAdditionalContent has to run
 * before Update, because Intersecting reads the guardian it finds there.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.Screens;
using Owlboy.Shaders;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeWall : BaseEnemyMovement
    {
        private Guardian2Movement guardian;
        private Rectangle checkRect;
        private bool exploded;
        private ParticleCreator boulderCreator, rockCreator;

        public SpikeWall(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(-52, -139, 107, 130);
            // checkRect is a fixed copy of the collision rectangle, taken once.
            checkRect = self.collisionRect;

            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            // The white shader is loaded up front but stays disabled until Explode turns it on.
            self.TexRenderer.SetUseEffect(false);

            // When rotated about 180°, the box is moved down by its own height. With Y -139 and
            // height 130, the new Y of -9 spans -9 to 121 below the origin instead of above it.
            if (self.angle.IsCloseTo(Geometry.Rad(180)))
            {
                var collisionDefinition = self.collisionDefinition;
                self.SetCollisionDefinition(collisionDefinition.X,
                    collisionDefinition.Y + collisionDefinition.Height,
                    collisionDefinition.Width,
                    collisionDefinition.Height);
                checkRect = self.collisionRect;
            }

            // Both creators load their textures here, so Explode can take particle sprites
            // directly.
            boulderCreator = new ParticleCreator(level,98,88, new string[] { "Levels\\Rocks\\_Brown\\rocks05" })
            { Layer = level.layerDictionary["aboveLayer"] };
            boulderCreator.LoadTexture();
            rockCreator = new ParticleCreator(level,19,19, new string[] { "Levels\\Dungeon2\\sprBoulderParticle_19x19_strip1" })
            { Layer = level.layerDictionary["aboveLayer"] };
            rockCreator.LoadTexture(); 
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // First throws if the "Guardian" NPC carries no Guardian2Movement.
            guardian = level.npcList["Guardian"].SpriteAnimators.OfType<Guardian2Movement>().First();
        }

        public bool Intersecting => guardian.self.collisionRect.Intersects(checkRect) || level.hero.collisionRect.Intersects(checkRect);

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            // Once exploded, Update calls Explode every tick regardless of contact, which is how
            // it polls for the StopTimeScreen to close.
            if (!exploded && !Intersecting)
                return;

            // Damage happens only on the contact tick that triggers the explosion, and only if the
            // hero is touching; a guardian-only contact bursts the wall without hurting anyone.
            if(!exploded && level.hero.collisionRect.Intersects(checkRect))
                level.heroMove.HurtPlayer(20, false, true, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
            Explode();
        }

        private void Explode()
        {
            if(!exploded)
            {
                self.TexRenderer.SetUseEffect(true);
                GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 6), -1);

                exploded = true;
                return;
            }

            // The wall stays in place, flashing white, while any StopTimeScreen is on the stack.
            if (GameInfo.ScreenManager.ContainsScreen(typeof(StopTimeScreen)))
                return;

            self.destroy();

            // The burst area is read from the collision rectangle after destroy has been called.
            int x = self.collisionRect.X;
            int y = self.collisionRect.Y;
            int width = self.collisionRect.Width;
            int height = self.collisionRect.Height;

            for(int i = 0; i < 20; i++)
            {
                // Twenty pieces, each a boulder with roughly 30% chance, all thrown with a base
                // angle of 180°.
                CreateBurrowParticle(x + Utility.Randomize(width), y + Utility.Randomize(height), Geometry.Rad(180), Utility.Randomize(1f) < 0.3f);
            }

        } 
        private void CreateBurrowParticle(float x, float y, float angle, bool boulder = false)
        {
            TextureSprite sprite;
            if(boulder)
            {
                sprite = boulderCreator.GetSprite();
                sprite.SetPosition(Utility.Floor(x), Utility.Floor(y));
                sprite.SetScale(0.5f);
            } 
            else
            {
                sprite = rockCreator.GetSprite();
                sprite.SetPosition(Utility.Floor(x), Utility.Floor(y));
            }
                

            sprite.setOriginMiddle();
            sprite.SetCollisionDefinition(-5, -5, 10, 10);

            // The burst direction is the base angle plus 90°, plus a random amount up to 180°; for
            // a base of 180° that is 270° to 450°.
            float burstDir = angle + Geometry.Rad(90) + Utility.Randomize(Geometry.Rad(180));
            Vector2 force = Geometry.ToVector(40, burstDir);
            float i = 4f;
            float j = 1f;
            // Both divisors run from 1 to 4 with the base angle's cosine and sine. For 180°,
            // hSpeed is 4 and vSpeed is 1, so the 40-unit start displacement is cut to a quarter
            // horizontally.
            float burstDirXStrength = (float)System.Math.Cos(angle);
            float burstDirXAbs = Utility.Abs(burstDirXStrength);
            float hSpeed = j + (i - j) * burstDirXAbs;
            float burstDirYAbs = Utility.Abs((float)System.Math.Sin(angle));
            float vSpeed = j + (i - j) * burstDirYAbs;
            force.X /= hSpeed;
            force.Y /= vSpeed;
            sprite.X += Utility.Floor(force.X);
            sprite.Y += Utility.Floor(force.Y);
            
            //Map burstDir to [0,360]
            burstDir -= angle;
            // Subtracting the base angle and then mapping b to 180° − b mirrors the direction
            // about the 90° axis. For a base of 180° and a random amount of 0, the direction goes
            // 270° → 90° → 90°, then back to 270° once the base is added again.
            burstDir %= 2 * (float)System.Math.PI;
            //Reflect the vector and add angle to put it back into [angle,angle+360]
            //Negative direction means clockwise
            float dir = (Geometry.Rad(180) - burstDir + Geometry.Rad(360)) % Geometry.Rad(360);
            dir += angle;
            
            force = Geometry.ToVector(10 + Utility.Randomize(6f), dir);

            // The divisors are swapped relative to the displacement: for a base of 180°, the
            // launch speed of 10 to 16 keeps its full X and gets a quarter of its Y.
            force.X /= vSpeed;
            force.Y /= hSpeed;
            ParticleMovement pMover = new ParticleMovement(level, sprite, true, force.X, force.Y, Utility.Randomize(0.5f), 0.12f);
            pMover.bounceFromGround = true;
            pMover.grav.active = true;
            // Boulders fall with stronger gravity, 0.6 against 0.4 for rocks, and start from the
            // launch's vertical speed.
            pMover.grav.PullDelay = pMover.grav.MaxPull = boulder? 0.6f : 0.4f;
            pMover.grav.force = pMover.vspeed;
            pMover.grav.FloatingPointPrecision = true;
            pMover.grav.Bounce = true;
            pMover.grav.RecalculateDetectors(sprite, 0);
            pMover.rotateSpeed = -10 + Utility.Randomize(20f);
            pMover.frictionX = 0.02f;
            sprite.AddAnimator(pMover);

            // Each piece starts fading after a delay of 120 steps and then removes itself.
            FadeOutAndDestroy falloff = new FadeOutAndDestroy(level, sprite, 0.01f, 0, false)
            {
                delaySteps = 120
            };
            sprite.AddAnimator(falloff);
        }
    }
}
