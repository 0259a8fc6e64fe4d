/*
 * Controls a pillar door whose animator runs a fixed chain of animations and whose collision area
 * is present exactly while animation 3 is current. closeDoor queues animation 0 after a short
 * countdown; each finished animation below 4 advances to the next, and when animation 4 finishes
 * the animator resets to 0 and stops. CloseDoorInstant jumps straight to animation 2 with sound,
 * shake and particles. AddOpenFactor and RemoveOpenFactor accumulate an opening amount that opens
 * the door at 1 and closes it instantly when taken away from a full value.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LavaPillarDoor : SpriteAnimator
    {
        /// <summary>
        /// Frames between a closeDoor call and the start of animation 0; set to 1 in the
        /// constructor.
        /// </summary>
        private int delay;
        private int cooldown;
        private TextureSpriteAnimator anims;
        /// <summary>
        /// Set by closeDoor and cleared by OpenDoor and a full AddOpenFactor; Update counts
        /// cooldown up only while it is set.
        /// </summary>
        private bool startCountingDown;
        /// <summary>
        /// Accumulated opening amount; 1 or more means fully open.
        /// </summary>
        private float openFactor;
        /// <summary>
        /// Once cleared by Deactivate, every public door method except CloseDoorInstaNoEffect does
        /// nothing.
        /// </summary>
        private bool activated = true;
        /// <summary>
        /// Tracks whether the collision area is currently removed, so Update adds or removes it
        /// only on a change.
        /// </summary>
        private bool open;
        private bool instant;

        public LavaPillarDoor(Level level, TextureSprite self, TextureSpriteAnimator anims, string[] args) : base(level, self)
        {
            movementType = "LavaPillarDoor";
            this.anims = anims;
            // The shared animator stays off until a door action starts it.
            this.anims.active = false;
            this.anims.setAnimationDetails(0, 5, 1, 0, 0.05f, -1);
            this.anims.setAnimationDetails(1, 7, 1, 0, 0.05f, -1);
            this.anims.setAnimationDetails(3, 5, -1, 0, 0.05f, -1);
            // definedRectangles[0] is the door's collision area, so construction fails without it.
            if (self.definedRectangles == null)
            {
                throw new ArgumentException("DefineRect missing, add through mapeditor");
            }
            // args[0] equal to "true" starts the door closed: animation 3 is set and its collision
            // area added.
            if (args.Length != 0 && args[0] == "true")
            {
                anims.setAnimation(3, true, 0);
                anims.active = true;
                level.col.AddCollisionArea(self.definedRectangles[0]);
            }
            // args[1] names a level flag; any value other than -1 opens the door at load.
            if (args.Length > 1 && level.Flags[args[1]] != -1)
            {
                OpenDoor();
            }
            // Keeps the chain advancing and the collision in sync while the door is off screen.
            self.UpdateOffscreen = true;
            active = true;
            delay = 1;
        }

        public void Deactivate()
        {
            activated = false;
        }

        /// <summary>
        /// Ignored while the door is already closed (animation 3); a repeat call restarts the
        /// countdown.
        /// </summary>
        public void closeDoor()
        {
            if (activated && anims.CurrentAnimation != 3)
            {
                startCountingDown = true;
                cooldown = 0;
            }
        }

        /// <summary>
        /// Closes at once: particles, sound and shake only when visible, then animation 2 plus
        /// collision that pushes characters out.
        /// </summary>
        public void CloseDoorInstant()
        {
            if (activated)
            {
                if (self.IsInsideView(level))
                {
                    AudioManager.PlaySound("LavaPillarDoorCloseDoorInstant", "sndLavaPillarSmash");
                    level.cam.SetWildShake(12, 0.5f, 3);
                    
                    // Twenty smoke puffs spaced 6 px apart along the door angle, from -64 to +50,
                    // each pushed about 180 px along the perpendicular direction.
                    for (int i = 0; i < 20; i++)
                    {
                        Vector2 rotatedVector = self.Pos;
                        rotatedVector += Geometry.ToVector(-64 + 6 * i, self.angle);
                        rotatedVector += Geometry.ToVector(180 - Utility.Randomize(8), self.angle + Utility.ToRadians(270));
                        int x = (int)rotatedVector.X;
                        int y = (int)rotatedVector.Y;
                        TextureSprite smoke = TextureSprite.CreateSprite(level, "Effects\\sprYellowSmoke_37x25", 37, 25, x, y, self.Layer);
                        smoke.AddAnimator(new LightweightAnimator(level, smoke, 7, 0.06f + Utility.Randomize(0.06f))
                        {
                            CurrentFrame = Utility.Randomize(7)
                        });
                        smoke.AddAnimator(new FadeOutAndDestroy(level, smoke, 0.05f, 15 + Utility.Randomize(10)));
                        smoke.AddAnimator(new DecceleratedMovement(level, smoke, 3f, self.angle + Utility.ToRadians(90), 0.05f + Utility.Randomize(0.25f)));
                    }
                    // Ten debris pieces scattered across the door width, launched 65 degrees or
                    // more off the door angle with bouncing gravity and random spin.
                    for (int j = 0; j < 10; j++)
                    {
                        Vector2 rotatedVector = self.Pos;
                        rotatedVector += Geometry.ToVector(55 - Utility.Randomize(110), self.angle);
                        rotatedVector += Geometry.ToVector(180 + Utility.Randomize(8), self.angle + Utility.ToRadians(270));
                        int x = (int)rotatedVector.X;
                        int y = (int)rotatedVector.Y;
                        TextureSprite debris = TextureSprite.CreateSprite(level, "Effects\\sprBrownWallDebris_8x7_strip4", 8, 7, x, y, self.Layer);
                        LightweightAnimator lightweightAnimator = new LightweightAnimator(level, debris, 4, 0.12f);
                        lightweightAnimator.active = false;
                        lightweightAnimator.CurrentFrame = Utility.Randomize(3);
                        debris.AddAnimator(lightweightAnimator);
                        debris.AddAnimator(new FadeOutAndDestroy(level, debris, 0.025f, 0));
                        debris.setOriginMiddle();
                        debris.SetCollisionDefinition(-4, -4, 8, 8);
                        float angleInRadians = Utility.ToRadians(65 + Utility.Randomize(50));
                        Vector2 debrisVelocity = Geometry.ToVector(2f + Utility.Randomize(4f), self.angle + angleInRadians);
                        ParticleMovement particleMovement = new ParticleMovement(level, debris, true, debrisVelocity.X, debrisVelocity.Y, Utility.Randomize(0.5f), 0.12f);
                        particleMovement.bounceFromGround = true;
                        particleMovement.grav.active = true;
                        // Chained assignment gives PullDelay and MaxPull the same value of 0.3.
                        particleMovement.grav.PullDelay = particleMovement.grav.MaxPull = 0.3f;
                        particleMovement.grav.force = particleMovement.vspeed;
                        particleMovement.grav.FloatingPointPrecision = true;
                        particleMovement.grav.Bounce = true;
                        particleMovement.grav.RecalculateDetectors(debris);
                        particleMovement.IgnoreObstacles = true;
                        particleMovement.rotateSpeed = -10f + Utility.Randomize(20f);
                        particleMovement.frictionX = 0.02f;
                        particleMovement.PlaySound = false;
                        debris.AddAnimator(particleMovement);
                    }
                }
                anims.setAnimation(2, false, 0);
                Rad myAngle = Parse.AsRad(self.angle);
                // Same shift rule as elsewhere: within 0.1 rad of 0 or π pushes downward,
                // otherwise horizontally.
                Shift shift = (myAngle.CloseTo(new Rad(0f), 0.1f) || myAngle.CloseTo(Rad.Pi, 0.1f)) ? Shift.VERTICALDOWN : Shift.HORIZONTALFROMWALLTOWALL;
                level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
                anims.active = true;
            }
        }

        /// <summary>
        /// Same close as CloseDoorInstant without effects or the activated check, starting
        /// animation 2 at frame 2.
        /// </summary>
        public void CloseDoorInstaNoEffect()
        {
            anims.setAnimation(2, false, 0);
            anims.CurrentFrame = 2;
            Rad myAngle = Parse.AsRad(self.angle);
            Shift shift = (myAngle.CloseTo(new Rad(0f), 0.1f) || myAngle.CloseTo(Rad.Pi, 0.1f)) ? Shift.VERTICALDOWN : Shift.HORIZONTALFROMWALLTOWALL;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
            anims.active = true;
        }

        /// <summary>
        /// Cancels any queued close and plays animation 4; the collision itself is removed by
        /// Update once the current animation is no longer 3.
        /// </summary>
        public void OpenDoor()
        {
            if (activated)
            {
                startCountingDown = false;
                anims.setAnimation(4, false, 0);
                anims.active = true;

                if (self.IsInsideView(level))
                {
                    AudioManager.PlaySound("LavaPillarDoorOpenDoor", "openDoor");
                    level.cam.SetWildShake(6, 0.5f, 3);
                }
            }
        }

        /// <summary>
        /// Adds are ignored once the factor reaches 1; e.g. four adds of 0.25 reach 1.0 and switch
        /// to animation 4 once.
        /// </summary>
        public void AddOpenFactor(float value)
        {
            if (activated && openFactor < 1f)
            {
                openFactor += value;
                if (openFactor >= 1f)
                {
                    startCountingDown = false;
                    anims.setAnimation(4, false, 0);
                }
            }
        }

        /// <summary>
        /// From a full factor, the door first closes instantly and then the value is subtracted,
        /// e.g. 1.0 minus 0.25 leaves 0.75, so it takes another add to reopen.
        /// </summary>
        public void RemoveOpenFactor(float value)
        {
            if (activated)
            {
                if (openFactor >= 1f)
                {
                    CloseDoorInstant();
                    cooldown = 0;
                }
                if (openFactor > 0f)
                {
                    openFactor -= value;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // With delay 1, the first Update after closeDoor raises cooldown to 1 and starts
            // animation 0 immediately.
            if (startCountingDown && cooldown < delay)
            {
                cooldown++;
                if (cooldown >= delay)
                {
                    anims.active = true;
                    anims.setAnimation(0, true, 0);
                    if (level.cam.IsCloseWithinView(parent.X, parent.Y))
                    {
                        AudioManager.PlaySound("LavaPillarDoorReady", "sndLavaPillarReady");
                    }
                }
            }

            // Adds the collision when animation 3 becomes current and removes it for any other
            // animation; the open flag stops both from repeating every frame.
            if (anims.CurrentAnimation == 3 && open is true)
            {
                Rad myAngle = Parse.AsRad(self.angle);
                Shift shift = (myAngle.CloseTo(new Rad(0f), 0.1f) || myAngle.CloseTo(Rad.Pi, 0.1f)) ? Shift.VERTICALDOWN : Shift.HORIZONTALFROMWALLTOWALL;
                level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
                open = false;
            }

            if (anims.CurrentAnimation != 3 && open != true)
            {
                level.col.RemoveCollisionArea(self.definedRectangles[0]);
                open = true;
            }

            // Finished animations below 4 advance by one, with smash sound at the end of 1 and
            // camera shake at the end of 2; the return skips the reset below.
            if (anims.AnimationFinished)
            {
                if (anims.CurrentAnimation < 4)
                {
                    if (anims.CurrentAnimation == 1 && level.cam.IsCloseWithinView(parent.X, parent.Y))
                    {
                        AudioManager.stopSound("sndLavaPillarReady");
                        AudioManager.stopSound("sndLavaPillarSmash");
                        AudioManager.PlaySound("LavaPillarDoorSmash", "sndLavaPillarSmash");
                    }
                    if (anims.CurrentAnimation == 2 && level.cam.IsCloseWithinView(parent.X, parent.Y))
                    {
                        level.cam.SetWildShake(12, 0.5f, 3);
                    }
                    anims.setAnimation(anims.CurrentAnimation + 1, false, 0);
                    return;
                }
                // Reached only after animation 4 finishes: reset to 0, stop the animator and clear
                // the countdown.
                anims.setAnimation(0, true, 0);
                anims.active = false;
                cooldown = 0;
            }
        }
    }
}
