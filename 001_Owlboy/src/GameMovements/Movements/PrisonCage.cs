/*
 * Turns a sprite into a cage whose wall blocks passage until a bullet touches its door rectangle.
 * The constructor registers a named level event and reads three rectangles from the sprite.
 * LoadAdditionalContent finds the first foreground sprite with ID "prisonDoor", takes its animator
 * and closes the cage. Each active Update opens the cage on the first bullet hit, counts hits in
 * the level flag "prisonDoor" up to 5, and starts the event whenever the gunner is inside and that
 * event's flag is not 1. CloseCage and OpenCage both use the door animator, so they need
 * LoadAdditionalContent to have found it first.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements {
    [Obsolete]
    public class PrisonCage : SpriteAnimator {
        /// <summary>
        /// Wall bounds in tile units: each component of the first defined rectangle divided by 16.
        /// </summary>
        Rectangle wallArea;
        Rectangle insideArea;
        Rectangle doorArea;
        string eventname;
        bool eventActive;
        bool cageOpen;

        LightweightAnimator doorAnim;

        /// <summary>
        /// Hit counter mirrored in the level flag "prisonDoor". -1 means the door was never hit; 0
        /// to 5 picks the closed door frame in CloseCage.
        /// </summary>
        int open = -1;

        public PrisonCage(Level level, TextureSprite self, string[] args) : base(level, self) {
            eventname = args[0];
            LevelCreator.AddEvent(level, eventname);

            Rectangle rect = self.definedRectangles[0];
            insideArea = self.definedRectangles[1];
            doorArea = self.definedRectangles[2];

            // Integer division by 16 drops any remainder. A wall at pixel (320, 96) sized 32x64
            // becomes tile rectangle (20, 6, 2, 4).
            wallArea = new Rectangle(rect.X / 16, rect.Y / 16, rect.Width / 16, rect.Height / 16);
            insideArea = self.definedRectangles[1];

            eventActive = true;
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();

            SpriteList spriteList = level.layerDictionary["foreground"];
            foreach (Sprite s in spriteList) {
                Sprite sprite = s;
                if (sprite != null && sprite.spriteID == "prisonDoor") {
                    doorAnim = sprite.GetAnimator<LightweightAnimator>();
                    // Restores a saved hit count so the door frame shows earlier hits. Otherwise
                    // the flag is seeded with -1 so later writes by index find the key.
                    if (level.Flags.ContainsKey("prisonDoor")) {
                        open = level.Flags["prisonDoor"];
                    } else {
                        level.Flags.Add("prisonDoor", -1);
                    }
                    // The door animator is not left to run on its own; frames are set directly
                    // here and in OpenCage.
                    doorAnim.active = false;
                    // Adds the wall collision and picks the door frame from the restored count.
                    CloseCage(); 
                    break;
                }
            }
        }
        public override void Update(Sprite parent) {
            base.Update(parent);

            if (active) {
                foreach (Sprite s in level.bulletList.Values) {
                    // Only the first bullet touching the door opens the cage. Once cageOpen is
                    // set, later bullets skip this check until CloseCage clears it.
                    if (!cageOpen) {
                        if (s.collisionRect.Intersects(doorArea)) {
                            cageOpen = true;
                            OpenCage();

                            // Caps the stored count at 5, so the flag stays within -1..5. From -1,
                            // the first hit stores 0.
                            if (open < 5) {
                                open++;
                                level.Flags["prisonDoor"] = open;
                            }

                            // The bullet that opened the cage is consumed: impact sound, destroy
                            // animation or effect where those animators exist, then removal.
                            BulletAnimation animator = s.GetAnimator<BulletAnimation>();
                            if (animator != null) {
                                animator.PlayImpactSound();
                                animator.DestroyAnimation(s);
                            }

                            LightweightBullet lb = s.GetAnimator<LightweightBullet>();
                            if (lb != null) {
                                lb.CreateDestroyEffect();
                            }
                            s.destroy();
                        }
                    }
                }

                if (eventActive) {
                    if (level.sprGunner.collisionRect.Intersects(insideArea)) {
                        // A flag value of 1 for the event name stops further triggering. A missing
                        // or other value starts the event again on every frame the gunner overlaps
                        // the inside area.
                        if (level.Flags.ContainsKey(eventname) && level.Flags[eventname] == 1) {
                            eventActive = false;
                        } else {
                            StartEvent(eventname);
                        }
                    }
                }
            }
        }
        public void OpenCage() {
            int x = wallArea.X;
            int y = wallArea.Y;
            // Only the wall's first tile column is cleared, over its full height. Tile rect (20,
            // 6, 2, 4) clears from (20, 6) to (21, 10).
            int x2 = x + 1;
            int y2 = y + wallArea.Height; 

            level.RemoveCollision(x, y, x2, y2);
            // The pixel collision area of the first defined rectangle is removed as well as the
            // tile collision.
            level.col.RemoveCollisionArea(self.definedRectangles[0]);

            // Frame 1 is the open door; CloseCage uses frame 0 or frames 2 and up.
            doorAnim.CurrentFrame = 1;
            doorAnim.UpdateSourceRect();

            CreateMetalDebris(20);
        }

        private void CreateMetalDebris(int number) {
            for (int i = 0; i < number; i++) {
                int sprId = 1 + Utility.Randomize(4);
                int x = doorArea.X;
                int y = doorArea.Y + Utility.Randomize(doorArea.Height);

                TextureSprite s = TextureSprite.CreateSprite(level, @"Destructables\Debris\Metal\" + sprId, 13, 17, x, y, self.Layer, true);
                s.setOriginMiddle();
                s.SetCollisionDefinition(-5, -5, 10, 10);

                s.AddAnimator(new FadeOutAndDestroy(level, s, 0.02f, 60));

                // Speed is a random value up to 5. The angle is 160 degrees plus a random offset
                // up to 40, a fan centred on 180.
                Vector2 vector = Geometry.ToVector(Utility.Randomize(5f), Geometry.Rad(180) - Geometry.Rad(20) + Utility.Randomize(Geometry.Rad(40)));
                ParticleMovement par = new ParticleMovement(level, s, true, vector.X, vector.Y, Utility.Randomize(0.5f), 0.12f) {
                    bounceFromGround = true
                };
                par.grav.active = true;
                par.grav.PullDelay = par.grav.MaxPull = 0.16f;
                // The gravity starts from the particle's launch vertical speed, so the arc
                // continues from the throw.
                par.grav.force = par.vspeed;
                par.grav.FloatingPointPrecision = true;
                par.grav.Bounce = true;
                par.grav.RecalculateDetectors(s);

                par.rotateSpeed = -10 + Utility.Randomize(20f);
                par.frictionX = 0.02f;
                s.AddAnimator(par);
            }
        }

        public void CloseCage() {
            Rectangle rect = wallArea;
            int x = rect.X;
            int y = rect.Y;
            int x2 = rect.X + rect.Width;
            int y2 = rect.Y + rect.Height;
            level.AddCollision(x, y, x2, y2);

            // -1 (never hit) shows frame 0. A count n shows frame n + 2, so counts 0..5 map to
            // frames 2..7.
            if (open < 0) {
                doorAnim.CurrentFrame = 0;
            } else {
                doorAnim.CurrentFrame = open + 2;
            }

            // Clearing this lets the next bullet on the door open the cage again.
            cageOpen = false;
            doorAnim.UpdateSourceRect();
        }
    }
}
