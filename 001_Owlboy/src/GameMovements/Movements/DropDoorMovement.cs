/*
 * Holds a door that slides down into place and back up, together with dust and light particle
 * helpers. DropDoorMovement only animates: Drop, Open and DropInsta set its state, and Update
 * eases the sprite between its raised and resting Y. While moving it jitters the door and shakes
 * the camera; at the ends of travel it adds or removes the door's second defined rectangle as
 * collision. DustParticle is a pooled particle that DustParticleCreator premakes and takes back
 * through Requeue. ConeDustSpawner places pooled light particles at random points in a cone around
 * its sprite at a fixed interval.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DropDoorMovement : SpriteAnimator
    {
        bool drop = false;
        float closeFactor;

        readonly int origY;
        readonly int targetY;

        DustParticleCreator dustParticleCreator;

        public DropDoorMovement(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            movementType = "DropDoorMovement";
            // The placed Y is the closed position.
            targetY = self.Y;
            self.SetOrigin(0, 0);
            // Lifts the door so its bottom sits at the top of the first defined rectangle. For
            // example, with a bottom at 300 and a rectangle top at 200, it moves up by 100 and
            // starts raised.
            int offset = self.DestinationRect.Bottom - self.definedRectangles[0].Top;
            self.Y -= offset;
            origY = self.Y;
            self.zOrder = int.MinValue;
        }

        public DropDoorMovement(Level level, TextureSprite self) : this(level, self, null)
        {

        }

        /// <summary>
        /// Drop and Open only flip the direction; Update moves the door toward closed or open over
        /// many ticks and can reverse partway.
        /// </summary>
        public void Drop()
        {
            drop = true;
        }

        public void Open()
        {
            drop = false;
        }

        /// <summary>
        /// Closes immediately and adds collision without shaking or displacing characters, unlike
        /// the animated close.
        /// </summary>
        public void DropInsta()
        {
            closeFactor = 1;
            self.offsetX = 0;
            self.Y = targetY;
            drop = true;
            if (self.definedRectangles.Count > 1)
            {
                level.col.AddCollisionArea(self.definedRectangles[1]);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (drop)
            {
                if (closeFactor < 1)
                {
                    // Closing at 0.005 per tick takes 200 ticks with ease-out; opening at 0.01 per
                    // tick takes 100 ticks with ease-in.
                    closeFactor += 0.005f;
                    // Random horizontal jitter around zero while moving; it is reset to 0 at
                    // either end.
                    self.offsetX = 3 - GamedevUtility.Utility.Randomize(6);
                    if (level.ticks % 5 == 0)
                    {
                        Rectangle col = self.definedRectangles[0];
                        int firstDropY = col.Top;
                        int currentDropY = self.DestinationRect.Bottom;
                        // Every 5 ticks, puffs an explosion somewhere in the band the door has
                        // already lowered into, between the rectangle top and the door's current
                        // bottom.
                        if (currentDropY > firstDropY)
                        {
                            int x = self.DestinationRect.X + GamedevUtility.Utility.Randomize(self.DestinationRect.Width);
                            int y = (firstDropY) + GamedevUtility.Utility.Randomize(currentDropY - firstDropY);
                            Vector2 pos = new Vector2(x, y);
                            level.effects.CreateSmallExplosion(pos, level.spriteLayer);
                        }
                        level.cam.SetWildShake(6, .5f, 3);
                    }
                    self.Y = (int)Tween.ByFunction(origY, targetY, closeFactor, Tween.EaseOutSine);

                    if (closeFactor >= 1)
                    {
                        self.offsetX = 0;
                        self.Y = targetY;
                        level.cam.SetWildShake(12, .5f, 3);
                        if(self.definedRectangles.Count > 1)
                        {
                            var rect = self.RealDestRect;

                            // Characters caught in the new collision are pushed down for a tall,
                            // narrow door and to the right otherwise.
                            Shift shift = rect.Width < rect.Height ? Shift.Down : Shift.Right;
                            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[1], shift, true);
                        }
                    }
                }
            }
            else
            {
                if (closeFactor > 0)
                {
                    closeFactor -= 0.01f;
                    level.cam.SetWildShake(3, .5f, 3);
                    self.offsetX = 3 - GamedevUtility.Utility.Randomize(6);
                    self.Y = (int)Tween.ByFunction(origY, targetY, closeFactor, Tween.EaseInSine);
                    if (level.ticks % 5 == 0)
                    {
                        // Pitch is 1 - closeFactor, so the sound rises as the door opens.
                        AudioManager.PlaySoundPitched("DropDoorOpening", "crushSmall", 1 - closeFactor);
                    }
                    if (closeFactor <=0)
                    {
                        self.Y = origY;
                        self.offsetX = 0;
                        AudioManager.PlaySound("DropDoorOpened", "sndBoulderLand");
                        level.cam.SetWildShake(9, .5f, 3);
                        if (self.definedRectangles.Count > 1)
                        {
                            // Collision is removed only once the door is fully open.
                            level.col.RemoveCollisionArea(self.definedRectangles[1]);
                        }
                    }
                }
            }
        }
    }

    public class DustParticle : Recycler
    {
        DustParticleCreator creator;

        FadeOutAndDestroy fadeOut;

        /// <summary>
        /// The vertical start speed is -2 plus a random amount, matching the vspeed that Place
        /// re-rolls.
        /// </summary>
        public DustParticle(Level level, TextureSprite self, DustParticleCreator creator) : base(level, self)
        {
            this.creator = creator;
            ParticleMovement particleMovement = ParticleMovement.WithoutCollisions(
                level, self, 0, -2 + GamedevUtility.Utility.Randomize(1f), 0, 0.1f, 0, 0);

            self.AddAnimator(particleMovement);

            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(7, -1, 0, 0.12f);

            RandomizeDust();

            // Fades the particle out; the fade is reset on every reuse.
            fadeOut = new FadeOutAndDestroy(level, self, 0.05f, 5);
            self.AddAnimator(fadeOut);
        }

        public override void Requeue()
        {
            creator.Requeue(this);
        }

        /// <summary>
        /// Reuse path: restores speed, full alpha, a random frame and animation speed, and the
        /// fade, before the base placement.
        /// </summary>
        public override void Place()
        {
            ParticleMovement pMovement = self.GetAnimator<ParticleMovement>();
            pMovement.vspeed = -2 + GamedevUtility.Utility.Randomize(1f);

            self.Alpha = 1;

            RandomizeDust();

            fadeOut.Reset();
            base.Place();
        }


        /// <summary>
        /// Picks one of the 7 frames and an animation speed of 0.08 plus a random amount up to 0.4.
        /// </summary>
        void RandomizeDust()
        {
            self.CurrentFrame = GamedevUtility.Utility.Randomize(7);
            self.Animator.setAnimationSpeed(0, 0.08f + GamedevUtility.Utility.Randomize(0.4f));
        }

    }

    public class DustParticleCreator : OldEffectCreator<DustParticle>
    {
        public DustParticleCreator(Level level) : base(level)
        {
        }

        /// <summary>
        /// Builds a creator each call and initializes it with the 37x25 smoke sheet.
        /// </summary>
        public static DustParticleCreator GetOrNew(Level level)
        {
            DustParticleCreator c = new DustParticleCreator(level);
            c = (DustParticleCreator)Init(c, "Effects\\sprYellowSmoke_37x25", 37, 25, 30);
            return c;
        }

        protected override DustParticle PremakeParticle()
        {
            TextureSprite sprite = GetTextureSprite();
            sprite.setOriginMiddle();

            //assign movement
            DustParticle movement = new DustParticle(level, sprite, this);
            sprite.AddAnimator(movement);

            return movement;
        }
    }

    public class ConeDustSpawner : SpriteAnimator
    {
        float length;
        float minLength = 0;
        float angleStart;
        float angleOffset;
        int spawnDelay;
        int maxDelay;


        Pool<ReuseSprite> dustPool;

        /// <summary>
        /// Arguments: cone length, start angle and half-spread in degrees, spawn interval in ticks,
        /// and an optional minimum length. The first delay is random so spawners do not fire in
        /// step.
        /// </summary>
        public ConeDustSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            length = Parse.AsFloat(args[0]);
            angleStart = Geometry.Rad(Parse.AsFloat(args[1]));
            angleOffset = Geometry.Rad(Parse.AsFloat(args[2]));
            maxDelay = Parse.AsInt(args[3]);
            spawnDelay = Utility.Randomize(maxDelay);

            if(args.Count > 4)
            {
                minLength = Parse.AsFloat(args[4]);
            }

            dustPool = Pool.SharedSprites<LightParticle>("beamDust", level, 10,
                                                        "Effects\\LightParticles\\lightParticle_1x1_strip4", 1, 1);

        }

        public override void Update(Sprite parent)
        {
            spawnDelay--;
            if(spawnDelay <= 0)
            {
                spawnDelay = maxDelay;
                float lengthSpawn = minLength + (Utility.Randomize(length) - minLength);
                // Spreads the angle to both sides of angleStart, out to angleOffset.
                float angleSpawn = angleStart + (angleOffset - Utility.Randomize(angleOffset) * 2);

                Vector2 posSpawn = self.Pos + Geometry.ToVector(lengthSpawn, angleSpawn);

                // Places one particle from the pool named "beamDust" at the chosen point, on this
                // sprite's layer.
                dustPool.PlaceParticle(posSpawn, self.Layer);
            }
            base.Update(parent);
        }
    }

}
