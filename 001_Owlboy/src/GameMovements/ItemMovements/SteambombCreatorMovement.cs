/*
 * Spawns steambombs one at a time from a fixed point and tracks how many of its bombs are alive
 * through the public children count, which SteambombMovement.Explode lowers through its Creator.
 * Update first waits, if trigger rectangles are defined, until the hero touches the first one.
 * After that it counts countDown down and calls SpawnSteambomb when it reaches zero. With a
 * non-empty overlap rectangle, the countdown pauses while any active pickup carrying a
 * SteambombMovement sits inside that area. SpawnSteambomb asks the shared particle pool for a
 * bomb, resets the countdown, and scatters twelve fading barb debris sprites.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class SteambombCreatorMovement : SpriteAnimator
    {
        readonly SteambombParticles           particles;
        readonly SortedList<string, Sprite> rockList;
        int                                 countDown;
        Rectangle                           overlap;
        /// <summary>
        /// Handed to every spawned bomb; SteambombMovement ignores horizontal collisions while it
        /// is inside this rectangle.
        /// </summary>
        Rectangle?                          noCollision;
        public           int                children   = 0;
        public bool PermanentlyShelled { get; private set; }

        public SteambombCreatorMovement(Level              level,
                                        TextureSprite self,
                                        SteambombParticles particles,
                                        Rectangle          overlap,
                                        Rectangle?         noCollision)
            : this(level.sprites,
                   self,
                   particles,
                   MovementCreator.buildingLevel.pickUpObjectList,
                   overlap)
            => this.noCollision = noCollision;

        /// <summary>
        /// False while waiting for the hero to enter definedRectangles[0]; once set, it stays true.
        /// </summary>
        bool activated      = true;
        bool autoSpawn      = true;

        public SteambombCreatorMovement(SpriteHandler              spriteHandler,
                                        TextureSprite        self,
                                        SteambombParticles         particles,
                                        SortedList<string, Sprite> rockList,
                                        Rectangle                  overlap)
            : base(spriteHandler, self)
        {
            active = true;

            this.particles = particles;
            this.rockList  = rockList;
            this.overlap   = overlap;
            countDown      = 1;

            _spriteHandler.AddCustomTexture("steambomb");
            _spriteHandler.AddCustomTexture("dust");

            movementType = "SteambombCreator";

            // An empty overlap leaves the creator inactive until Activate is called.
            if (overlap == Rectangle.Empty)
                active = false;
            if (self.definedRectangles != null)
                activated = false;

            if (self.spriteID == "SteamBombCreatorTopRight1")
                PermanentlyShelled = true;
        }

        public bool SpawnNpcs { get; set; }

        public void Activate()   => active = true;
        public void Deactivate() => active = false;

        public void DeactivateAutoSpawn() => autoSpawn = false;

        public void SpawnSteambomb()
        {
            // At most one live bomb per creator; extra calls while one exists do nothing.
            if (children >= 1) return;

            children++;

            particles.CreateNewParticle(self.X, self.Y, this, noCollision, SpawnNpcs);

            // Starting at 1 in the constructor makes the first bomb appear on the first eligible
            // frame; later bombs wait 30 counted frames.
            countDown = 30;

            AudioManager.PlaySound("SteambombCreatorSpawnSteambomb", "sndScrewInPlace");

            for (int i = 0; i < 12; i++)
            {
                var barb = new TextureSprite(_spriteHandler, "barb-debris", 12, 13);

                barb.LoadTexture();
                barb.setOriginMiddle();
                barb.angle = Geometry.Rad(Utility.Randomize(360));
                barb.CreateAnimations(level, 1, false, null);
                barb.DefineAnimation(4, 0, 0, 0, -1, "", null);
                barb.Animator.CurrentFrame = Utility.Randomize(4);

                var barbFade = new FadeOutAndDestroy(_spriteHandler, 0.025f, barb);

                barb.AddAnimator(barbFade);
                barb.AddToLayer(level.spriteLayer);
                // Debris starts up to 50 px either side of the creator and up to 10 px above it.
                barb.X = self.X +  (50  - Utility.Randomize(100));
                barb.Y = self.Y -  (Utility.Randomize(10));

                var barbParticle = new ParticleMovement(_spriteHandler, barb);

                barbParticle.rotateSpeed = 4 - Utility.Randomize(8);
                barbParticle.vspeed      = 2 + Utility.Randomize(1);
                // Horizontal speed grows with the offset from the centre, so pieces fly outward; a
                // barb 40 px to the right starts at 2 px per frame.
                barbParticle.hspeed      = ((barb.X - self.X) / 20f);
                barbParticle.frictionX   = 0.025f;
                barbParticle.gravity     = 0.1f;

                barb.AddAnimator(barbParticle);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (activated)
            {
                // Deactivate or DeactivateAutoSpawn stop all automatic spawning, leaving only
                // direct SpawnSteambomb calls.
                if (!active || !autoSpawn) return;
                switch (overlap)
                {
                    // Overlap mode: countDown drops only on frames with no steambomb in the area,
                    // and it may go below zero; SpawnSteambomb still refuses while children is 1.
                    case var _ when overlap != Rectangle.Empty:
                        bool shouldSpawn = true;

                        foreach (var pickup in rockList.Values)
                        {
                            if (!pickup.Active ||
                                !pickup.collisionRect.Intersects(overlap)) continue;
                            // Any SteambombMovement on an overlapping pickup blocks this frame's
                            // countdown.
                            foreach (var mortar in pickup.SpriteAnimators.OfType<SteambombMovement>())
                            {
                                shouldSpawn = false;
                            }
                        }

                        if (shouldSpawn)
                        {
                            countDown--;
                        }

                        if (countDown <= 0)
                        {
                            SpawnSteambomb();
                        }

                        break;

                    // Reached only with an empty overlap after Activate; here the countdown runs
                    // only while no bomb of this creator is alive.
                    case var _ when children < 1:
                        if (countDown > 0)
                            countDown--;
                        if (countDown <= 0)
                        {
                            SpawnSteambomb();
                        }

                        break;
                }
            }
            else
            {
                // Only the first defined rectangle acts as the trigger.
                if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    activated = true;
                }
            }
        }
    }
}
