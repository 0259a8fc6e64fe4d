/*
 * Sets up a falling-rock demonstration: the main sprite and ten randomly offset clones each get a
 * Rock animator that hangs in place until the hero enters the first defined rectangle, then falls
 * after a random delay. Each rock looks up a HazardBlade by the ID in args[0] during
 * LoadAdditionalContent and tests the blade's 50-pixel circle every frame. A rock the blade
 * touches bursts into six debris sprites and destroys itself. The outer animator only builds and
 * keeps the rocks; the behavior runs in the Rock animators attached to each sprite.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BladeDemonstrator : SpriteAnimator
    {
        private List<Rock> rocks; 

        public BladeDemonstrator(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // ToList runs the lazy iterator right away, so all eleven rocks and their sprites are
            // created during construction rather than on some later enumeration.
            this.rocks = CreateRocks(args).ToList();
        }

        /// <summary>
        /// Yields the main sprite's rock first, then ten clones; each Rock is also added as an
        /// animator to its own sprite, which is what makes it update.
        /// </summary>
        private IEnumerable<Rock> CreateRocks(Arguments args)
        {
            Rock main = new Rock(base.level, base.self, args);
            self.AddAnimator(main);
            yield return main;
            for (int i = 0; i < 10; i++)
            {
                TextureSprite clone = TextureSprite.FromSameTexturedSprite(level, self, true);
                // Taking the roll away from 30 centers the scatter on the original X: a roll of 0
                // shifts the clone 30 pixels right, and a roll of 60 shifts it 30 pixels left.
                clone.X += 30-Utility.Randomize(60);
                // Clones take the main sprite's defined rectangles, so every rock reads the same
                // first rectangle as its trigger area.
                clone.definedRectangles = self.definedRectangles;
                clone.setOriginMiddle();
                Rock rock = new Rock(level,clone, args);
                clone.AddAnimator(rock);
                yield return rock;
            }

            
        }

        private class Rock : SpriteAnimator
        {
            private bool fallStarted;
            private string bladeID;
            private HazardBlade blade;
            private ParticleMovement particle;
            private Rectangle insideRect;

            public Rock(Level level, TextureSprite self, Arguments args) : base(level, self)
            {
                // args[0] is the enemy-list ID of the blade; it is only resolved later, in
                // LoadAdditionalContent.
                this.bladeID = args[0];
                this.insideRect = self.definedRectangles[0];
                self.SetCollisionDefinition(-10,-10,20,20);
                // The particle starts with zero speed, ignores obstacles and has its gravity off,
                // so the rock hangs until Update switches gravity on.
                particle = ParticleMovement.BouncerWithSpeed(level, self, 0, 0);
                particle.IgnoreObstacles = true;
                particle.grav.active = false;
                particle.grav.IgnoreCollisions = true;
                self.AddAnimator(particle);
            }

            public override void LoadAdditionalContent()
            {
                // Update uses blade without a null check, so this lookup must have run before the
                // first active Update; the ID is dropped once resolved.
                blade = level.enemyList[bladeID].GetAnimator<HazardBlade>();
                bladeID = null;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                {
                    return;
                }

                TextureSprite hero = level.hero;
                // fallStarted makes the trigger fire once, so later frames inside the rectangle
                // don't schedule another fall.
                if (!fallStarted && hero.collisionRect.Intersects(insideRect))
                {
                    fallStarted = true;
                    // The random delay staggers the rocks so they don't all start dropping on the
                    // same frame.
                    Delay(Utility.Randomize(60), () =>
                    {
                        particle.grav.active = true;
                    });
                }

                bool hit = blade.CircleCollision(self);
                // The ShouldDelete check skips a rock already marked for deletion, so a rock still
                // overlapping the blade doesn't spawn a second burst of debris.
                if (hit && !self.ShouldDelete())
                {
                    CreateDebris(6);
                    self.destroy();
                }
            }

            private void CreateDebris(int count)
            {
                for (int i = 0; i < count; i++)
                {
                    TextureSprite debris = TextureSprite.CreateSprite(level, "barb-debris", 12, 13, self.X, self.Y, base.self.Layer, true);
                    debris.SetSourceRect(Utility.Randomize(4),0,12,13);
                    // Debris is thrown 130 degrees back from the direction toward the blade, then
                    // turned by 20 degrees times a random fraction; with a blade at 0 degrees and
                    // a fraction between 0 and 1, that is -130 to -110 degrees, at speed 5 plus up
                    // to 2.
                    Rad spawnDir = new Rad(self.PointDirection(blade.self));
                    spawnDir -= new Deg(130);
                    spawnDir += new Deg(20) * Utility.Randomize(1f);
                    Vector2 throwSpeed = Geometry.ToVector(5 + Utility.Randomize(2f), spawnDir);
                    ParticleMovement move = ParticleMovement.BouncerWithSpeed(level, debris, throwSpeed);
                    move.grav.PullDelay = 0.16f;
                    move.grav.MaxPull = 0.16f;
                    debris.AddAnimator(move);
                }
            }
        }

      
    }
}
