/*
 * Runs the school scene under bombardment. Its timers drive distant explosions with a camera
 * shake, a white sky overlay and BombFlashSchool flashes. Every 720–839 updates they also drive a
 * larger shake. While the camera shakes hard, wood debris falls from any debris rectangle in view,
 * drawn from a pool of 50. LoadAdditionalContent prunes the NPC cast by story flags, locks the
 * exit door and gathers the flash sprites, so it must run before Update. When Alphonse stands
 * fully inside the first defined rectangle, the named event starts once.
 */
using Microsoft.Xna.Framework;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

using System.Collections.Generic;

using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using static GamedevUtility.Utility;
using static Owlboy.GameMovements.LevelCreator;

namespace Owlboy.GameMovements.Movements
{
    public class AdventSchoolManager : SpriteAnimator
    {
        #region sub-classes

        /// <summary>
        /// Controls one of the two owl students: with move set, it drifts left while airborne, and
        /// with land set, it fades out once grounded.
        /// </summary>
        public class Student : SpriteAnimator
        {
            public bool move, land;

            float x;
            Gravity grav;

            public Student(Level level, TextureSprite self) : base(level, self) { }

            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();

                x = self.X;
                // grav is fetched here, and Update dereferences it, so content must load before
                // the first Update.
                grav = self.MustGetAnimator<Gravity>();
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if (move)
                {
                    // Moves 3 pixels left per update only while in the air, never past x 30.
                    if (!grav.CheckBottom())
                    {
                        x -= 3;
                        x = System.Math.Max(30, x);
                        self.X = (int)x;
                    }
                }

                if (land)
                {
                    // Fades by 0.02 per grounded update, so it goes from full alpha to invisible
                    // in 50 updates.
                    if (grav.CheckBottom())
                        self.Alpha -= 0.02f;
                }
            }
        }

        #endregion sub-classes

        private string eventName;
        private bool eventDeactivated;

        private int explosionTimer;
        private int shakeTimer;
        private TextureSprite alphonse;

        private List<Rectangle> debrisRects;
        private Pool<ReuseSprite> debrisParticles;

        private List<BombFlashSchool> schoolFlashes;

        private TextureSprite whiteFlash;

        public AdventSchoolManager(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // The first explosion comes after 120 updates and the first big shake after 300.
            explosionTimer = 120;
            shakeTimer = 300;

            // Once both dreadnought flags exist, Update returns after base.Update, but the
            // constructor still finishes its setup.
            if (level.Flags.ContainsKey("Dreadnought1Dead") && level.Flags.ContainsKey("Dreadnought2Dead"))
            {
                active = false;
            }

            eventName = args[0];
            LevelCreator.AddEvent(level, eventName);

            // Rectangle 0 is the event trigger zone checked in Update; the rest are the areas
            // debris falls from.
            debrisRects = self.definedRectangles.Skip(1).ToList();

            debrisParticles = new Pool<ReuseSprite>(50, CreateDebrisParticle);

            // A screen-sized 800×600 white overlay on the sky layer, starting fully transparent.
            whiteFlash = TextureSprite.CreateSprite(level, "white", 32, 32, -435, -250, level.layerDictionary["sky"]);
            whiteFlash.SetDestinationRectWidth(800);
            whiteFlash.SetDestinationRectHeight(600);
            whiteFlash.Alpha = 0f;

            var os1 = (TextureSprite)level.storedSprites["Owlstudent1"];
            var os2 = (TextureSprite)level.storedSprites["Owlstudent2"];

            os1.AddAnimator(new Student(level, os1));
            os2.AddAnimator(new Student(level, os2));
        }

        ReuseSprite CreateDebrisParticle(Pool<ReuseSprite> pool)
        {
            var variation = "wood_11x14";
            int width = 11;
            int height = 14;
            // Randomize(2) yields 0 or 1, so about half the pieces use the larger wood sprite.
            var r = Utility.Randomize(2);
            if (r == 0)
            {
                variation = "wood_19x22";
                width = 19;
                height = 22;
            }

            var p = new ReuseSprite(level, pool, $"Destructables\\Debris\\{variation}", width, height);
            p.UpdateOffscreen = true;
            p.setOriginMiddle();
            p.angle = Geometry.Rad(Utility.Randomize(360));

            // The spin is a random angle in degrees from -10 upward, converted to radians.
            var angleVel = Utility.ToRadians(-10 + Utility.Randomize(20));

            p.AddAnimator(new ParticleMovement(level, p, false,
                0f,
                0f,
                angleVel,
                0.1f));

            p.AddAnimator(new FadeOutAndDestroy(level, p, alphaPerStep: 0.02f));

            return p;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // First throws InvalidOperationException when no NPC has this spriteID, so the level
            // must contain Alphonse.
            alphonse = level.npcList.Values.OfType<TextureSprite>().First(ts => ts.spriteID == "Alphonse");

            if (level.npcList.ContainsKey("Librarian"))
                level.npcList["Librarian"].destroy();

            // After the scene has ended, the cast is removed so it does not replay.
            if (level.Flags["schoolSceneHasEnded"] == 1)
            {
                level.npcList["Mentor"].destroy();
                level.npcList["Professor"].destroy();
                level.npcList["AsioRival"].destroy();
                level.npcList["Owlstudent1"].destroy();
                level.npcList["Owlstudent2"].destroy();
            }

            // The exit door stays disabled until AlphonseSavedTheDay is at least 1.
            if (level.Flags["AlphonseSavedTheDay"] < 1)
            {
                level.allDoors["DoorToAdvent"].AlterableValues["active"] = 0;
            }

            schoolFlashes = level.GetInteractiveAnimators<BombFlashSchool>();
        }

        #region Update

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            // Explosions pause while shakeTimer is 60 or below, keeping the last 60 updates before
            // a big shake free of them.
            if (shakeTimer > 60)
            {
                explosionTimer -= 1;
                if (explosionTimer <= 0)
                {
                    // The next explosion comes in 180 updates plus a random extra of up to 60.
                    explosionTimer = 180 + Utility.Randomize(60);

                    var explosionVariation = "distantExplosion1";
                    var randomVariation = 1 + Utility.Randomize(4);

                    switch (randomVariation)
                    {
                        case 0:
                            level.cam.SetWildShake(3, 0.1f);
                            break;

                        case 1:
                            explosionVariation = "distantExplosion2";
                            level.cam.SetWildShake(3, 0.1f);
                            break;

                        case 2:
                            explosionVariation = "distantExplosion3";
                            level.cam.SetWildShake(3, 0.1f);
                            break;

                        case 3:
                            explosionVariation = "distantExplosion4";
                            level.cam.SetWildShake(3, 0.1f);
                            break;

                        case 4:
                            explosionVariation = "distantExplosion5";
                            level.cam.SetWildShake(3, 0.05f);
                            break;
                    }

                    AudioManager.PlaySoundPitched("schoolExplosion", explosionVariation, Utility.Randomize(0.5f));

                    // Raises the overlay only to 0.25 and never dims a brighter flash already
                    // fading.
                    if (whiteFlash.Alpha < 0.25f)
                        whiteFlash.Alpha = 0.25f;

                    foreach (var flash in schoolFlashes)
                        flash.Flash(0.5f);
                }
            }
            //end bomb explosions

            shakeTimer -= 1;
            
            // The smash sound plays 30 updates before the big shake lands.
            if (shakeTimer == 30)
            {
                AudioManager.PlaySoundPitched("schoolSmash", "rock_smash", Utility.Randomize(0.5f));
            }

            if (shakeTimer <= 0)
            {
                // The next big shake comes in 720 updates plus a random extra of up to 120.
                shakeTimer = 720 + Utility.Randomize(120);
                level.cam.SetWildShake(3, 0.1f);

                whiteFlash.Alpha = 0.75f;

                foreach (var flash in schoolFlashes)
                    flash.Flash(0.0f);
            }

            // Fades 0.01 per update, so the 0.75 flash clears in 75 updates.
            whiteFlash.Alpha = Utility.StepTowards(whiteFlash.Alpha, 0.01f, 0.0f);

            //end big shake

            CheckDebris();

            //end debris update

            if (self.definedRectangles[0].Contains(alphonse.collisionRect) && !eventDeactivated && !level.Flags.ContainsKey(eventName))
            {
                // eventDeactivated and the level flag together keep the event from starting more
                // than once.
                StartEvent(eventName);
                eventDeactivated = true;
            }
            //end event trigger check
        }

        /// <summary>
        /// Spawns one debris piece inside the visible part of an on-screen debris rectangle, but
        /// only on every third tick while the camera shake offset is above 3.1.
        /// </summary>
        private void CheckDebris()
        {
            var cam = level.cam;
            var viewRect = cam.ViewRect;
            var visibleRects = new List<Rectangle>();

            foreach (var debrisRect in debrisRects)
            {
                if (viewRect.Intersects(debrisRect))
                {
                    visibleRects.Add(debrisRect);
                }
            }

            if (visibleRects.Count > 0)
            {
                var shakeAmt = cam.WildShakeOffset;
                if (shakeAmt > 3.1f && level.ticks % 3 == 0)
                {
                    var index = Utility.Randomize(visibleRects.Count);
                    var rect = visibleRects[index];

                    // The x range is the horizontal overlap of the rectangle and the view, and y
                    // lies within the rectangle's top 8 pixels. Example: rect 100–300 and view
                    // 200–600 give px from 200 up to 299.
                    var left = MathHelper.Max(rect.Left, viewRect.Left);
                    var right = MathHelper.Min(rect.Right, viewRect.Right);
                    var px = left + Utility.Randomize(right - left);
                    var py = rect.Top + Utility.Randomize(8);

                    debrisParticles.PlaceParticle(px, py, level.spriteLayer);
                }
            }
        }

        #endregion Update
    }
}
