/*
 * Runs an aviary page of the pause menu in which each bird item the player holds becomes an
 * animated bird that flies in, lands on one of two perch curves and hops along it. The AviaryMenu
 * constructor fills static perch curves, a static center and static default properties, then
 * queues one entry per unit of each item whose name starts with "bird". AviaryBird reads those
 * statics, so a menu must be built before any bird is created. Once the page has stopped sliding
 * in, Update releases queued birds one at a time. Each bird owns its own timers and Bezier paths,
 * and writes its X through a PauseMenuMoveWithOffset so it scrolls with the page.
 */
using GamedevUtility;

using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.MenuMovements
{
    public partial class AviaryMenu : PauseSubMenu
    {
        /// <summary>
        /// Shared by all birds and replaced each time an AviaryMenu is constructed.
        /// </summary>
        public static BirdProperties DefaultProperties;

        private List<AviaryBird> birds;

        /// <summary>
        /// Curves birds land on; a bird's place on one is a Bezier parameter from 0 to 1, kept in
        /// AviaryBird.ratioOnPerch.
        /// </summary>
        public static List<Bezier> PerchRange;

        /// <summary>
        /// Anchor for each spawn X and the middle of the loops birds fly through between perches.
        /// </summary>
        public static Vector2 Center;

        /// <summary>
        /// One entry per bird still to create, in item order; spawnedBirds is the index of the next
        /// one.
        /// </summary>
        private List<string> birdsToSpawn;

        /// <summary>
        /// Updates until the next spawn; once it is left at 0, spawning is over.
        /// </summary>
        private int spawnTimer;

        private int spawnedBirds;
        private readonly SpriteList currentLayer;

        public AviaryMenu(SpriteHandler spriteHandler, TextureSprite tab, SpriteList currentLayer)
            : base(spriteHandler, tab, null)
        {
            this.currentLayer = currentLayer;
            CreateDefaultProperties();
            Center = new Vector2(200, 150);
            var path = new Bezier(new Vector2(123, 100), new Vector2(116, 201), new Vector2(380, 204), new Vector2(364, 100));
            var path2 = new Bezier(new Vector2(116, 251), new Vector2(200, 251), new Vector2(290, 251), new Vector2(380, 251));
            PerchRange = new List<Bezier>();
            PerchRange.Add(path);
            PerchRange.Add(path2);

            // Each unit of quantity becomes its own bird, so a bird item with quantity 3 queues
            // three entries of that name.
            var list = level.CurrentPlayerInfo.CurrentItems;
            birds = new List<AviaryBird>();
            birdsToSpawn = new List<string>();
            foreach (var item in list)
            {
                if (item.itemName.StartsWith("bird"))
                {
                    for (int i = 0; i < item.quantity; i++)
                    {
                        birdsToSpawn.Add(item.itemName);
                    }
                }
            }

            // The first bird appears 30 updates after the page is active and no longer sliding in.
            spawnTimer = 30;

        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The spawn countdown only runs once the page has settled, not while it is still
            // moving in.
            if (!active || SlidingIn)
            {
                return;
            }

            if (spawnTimer > 0)
            {
                spawnTimer--;
                // When no queued bird is left, the timer stays at 0 and this block never runs
                // again; otherwise the next bird follows 5 plus Utility.Randomize(15) updates
                // later.
                if (spawnTimer == 0 && spawnedBirds < birdsToSpawn.Count)
                {
                    spawnTimer = 5 + Utility.Randomize(15);
                    var bird = CreateBirdFromItemName(birdsToSpawn[spawnedBirds]);
                    birds.Add(bird);
                    spawnedBirds++;
                }
            }
        }


        /// <summary>
        /// Every bird item gets the default properties. The bird appears one body height above
        /// the top edge over Center and flies in; its X slides with this page.
        /// </summary>
        private AviaryBird CreateBirdFromItemName(string itemName)
        {
            var sprite = TextureSprite.CreateSprite(_spriteHandler, DefaultProperties.texture, 23, 19, (int)Center.X, -19, currentLayer);
            sprite.spriteID = itemName;
            var bird = new AviaryBird(_spriteHandler, sprite, DefaultProperties);
            sprite.AddAnimator(bird);
            // SubMenuMove lets SetPosition write the bird's X into origX, so the page offset is
            // added on top instead of the animator overwriting the flight position.
            bird.SubMenuMove = new PauseMenuMoveWithOffset(_spriteHandler, sprite, this);
            sprite.AddAnimator(bird.SubMenuMove);
            return bird;
        }

        private void CreateDefaultProperties()
        {
            DefaultProperties = new BirdProperties()
            {
                awareness = 10,
                flightPropensity = 10,
                groundEnergy = 10,
                shyness = 10,
                texture = "spr_bird_23x19",
                speed = 10,
                weight = 10,
                skipLength = 10
            };

        }
    }

    /// <summary>
    /// Drives one aviary bird as a small state machine: flying along flightPath, hopping along
    /// skipPath, or idling while skipTimer and flightTimer count down.
    /// </summary>
    public class AviaryBird : EnemyMovements.BaseEnemyMovement
    {


        protected readonly TextureSpriteAnimator anims;

        /// <summary>
        /// Unrounded position; the sprite receives its floored value through SetPosition.
        /// </summary>
        protected Vector2 pos;

        /// <summary>
        /// Both timers count down only while no path is active, and reaching 0 starts a hop or a
        /// flight.
        /// </summary>
        protected int flightTimer;
        protected int skipTimer;

        protected BirdProperties properties;

        /// <summary>
        /// Perch index into AviaryMenu.PerchRange and parameter on it; both are set when a path is
        /// planned, not when it finishes.
        /// </summary>
        private int currentPerch;
        private float ratioOnPerch;

        private Bezier skipPath;
        private Bezier flightPath;

        /// <summary>
        /// Progress along the active path from 0 to 1, reset to 0 at each start and finish.
        /// </summary>
        private float moveRatio;


        public AviaryBird(SpriteHandler spriteHandler, TextureSprite self, BirdProperties properties) : base(spriteHandler, self)
        {
            this.properties = properties;
            anims = new TextureSpriteAnimator(spriteHandler, 5);
            anims.setAnimationDetails(0, 1, 0, 0, 0.00f, -1);
            anims.setAnimationDetails(1, 28, 0, 0, 0.08f, -1);
            anims.setAnimationDetails(2, 1, 0, 0, 0.08f, -1);
            anims.setAnimationDetails(3, 29, 0, 0, 0.08f, -1);
            anims.setAnimationDetails(4, 6, -1, 0, 0.08f, -1);

            anims.active = true;
            self.AddAnimator(anims);
            pos = self.Pos;
            self.UpdateOffscreen = true;

            // A new bird starts with a flight, so it travels from its spawn point above the page
            // to a random perch before either timer runs.
            flightPath = CreateFlightPath();
            skipTimer = 20;
            flightTimer = 60;
        }

        public PauseMenuMoveWithOffset SubMenuMove { get; set; }



        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            if (skipPath != null || flightPath != null)
            {
                if (skipPath != null)
                {
                    // With the default speed 10 the step is 0.1, so a hop takes 10 updates; a
                    // flight's step of 10/600 takes 60.
                    float step = properties.speed / 100f;
                    moveRatio += step;
                    if (moveRatio >= 1)
                    {
                        pos = skipPath.Q4;
                        moveRatio = 0;
                        skipPath = null;
                        anims.PlayAnimation(0);
                        // With the default groundEnergy 10 the bird idles 20 updates before
                        // hopping again.
                        skipTimer = 10 + properties.groundEnergy;
                    }
                    else
                    {
                        pos = PointOnPath(skipPath, moveRatio);
                    }
                }
                else if (flightPath != null)
                {
                    float step = properties.speed / 600f;
                    moveRatio += step;
                    if (moveRatio >= 1)
                    {
                        pos = flightPath.Q4;
                        moveRatio = 0;
                        flightPath = null;
                        anims.PlayAnimation(0);
                        // Integer division: flightPropensity 10 gives 200 idle updates before the
                        // next flight, and it must be nonzero.
                        flightTimer = (2000 / properties.flightPropensity);
                    }
                    else
                    {
                        pos = PointOnPath(flightPath, moveRatio);
                    }
                }

                // Runs only while a path is active, so an idle bird keeps its last floored
                // position.
                SetPosition();

                return;
            }



            // Both timers tick in the same idle update; if they reach 0 together, the flight
            // branch below drops the new hop, so the flight wins.
            if (skipTimer > 0)
            {
                skipTimer--;
                if (skipTimer == 0)
                {
                    anims.PlayAnimation(4);
                    skipPath = CreateSkipPath();
                    moveRatio = 0;
                }
            }

            if (flightTimer > 0)
            {
                flightTimer--;
                if (flightTimer == 0)
                {
                    anims.PlayAnimation(4);
                    if (skipPath != null)
                    {
                        skipPath = null;
                        // The dropped hop gets a fresh skip countdown that starts after the flight
                        // lands.
                        skipTimer = 10 + properties.groundEnergy;
                    }
                    flightPath = CreateFlightPath();
                    moveRatio = 0;
                }
            }
        }

        /// <summary>
        /// Plans a hop of skipLength/200 along the current perch, which is 0.05 for the default 10.
        /// </summary>
        private Bezier CreateSkipPath()
        {
            var perch = AviaryMenu.PerchRange[currentPerch];

            float skipRatio = properties.skipLength / 200f;
            float targetRatio;
            // Picks the direction that stays within 0..1, or a random one when both do; for
            // example, ratioOnPerch 0.02 cannot go back 0.05, so the target is 0.07, and 0.98
            // gives 0.93.
            if (ratioOnPerch - skipRatio < 0)
            {
                targetRatio = ratioOnPerch + skipRatio;
            }
            else if (ratioOnPerch + skipRatio > 1)
            {
                targetRatio = ratioOnPerch - skipRatio;
            }
            else
            {
                //Randomize
                var whichDir = Utility.Randomize(1f) < 0.5f;
                targetRatio = whichDir ? ratioOnPerch + skipRatio : ratioOnPerch - skipRatio;
            }

            var q1 = this.pos;
            var q4 = PointOnPath(perch, targetRatio);
            // Control points 10 units above both ends make the hop arc upward, since screen Y
            // grows downward.
            var q2 = new Vector2(q1.X, q1.Y - 10);
            var q3 = new Vector2(q4.X, q4.Y - 10);

            // Set now, before the hop plays, so the next plan starts from the landing point.
            ratioOnPerch = targetRatio;

            var bezier = new Bezier(q1, q2, q3, q4);
            return bezier;
        }

        /// <summary>
        /// Picks a random perch and parameter, then curves there from the current position through
        /// two control points offset 40 from Center at random angles, so flights loop around the
        /// middle of the page.
        /// </summary>
        private Bezier CreateFlightPath()
        {
            var perchRange = AviaryMenu.PerchRange;
            var which = Utility.Randomize(perchRange.Count);
            float onPerch = Utility.Randomize(1f);

            var path = perchRange[which];
            var q1 = this.pos;
            float randomAngle = Utility.Randomize((float)Math.PI * 2f);
            var q2 = AviaryMenu.Center + Geometry.ToVector(40, randomAngle);
            randomAngle = Utility.Randomize((float)Math.PI * 2f);
            var q3 = AviaryMenu.Center + Geometry.ToVector(40, randomAngle);
            var q4 = PointOnPath(path, onPerch);

            currentPerch = which;
            ratioOnPerch = onPerch;

            var bezier = new Bezier(q1, q2, q3, q4);
            return bezier;
        }

        /// <summary>
        /// Evaluates the cubic Bezier by repeated linear interpolation (de Casteljau): ratio 0
        /// returns Q1, 1 returns Q4, and 0.5 gives the curve's midpoint rather than the midpoint of
        /// Q1 and Q4.
        /// </summary>
        private Vector2 PointOnPath(Bezier path, float ratio)
        {
            var a0 = path.Q1;
            var a1 = path.Q2;
            var a2 = path.Q3;
            var a3 = path.Q4;

            var b0 = Geometry.Lerp(a0, a1, ratio);
            var b1 = Geometry.Lerp(a1, a2, ratio);
            var b2 = Geometry.Lerp(a2, a3, ratio);

            var c0 = Geometry.Lerp(b0, b1, ratio);
            var c1 = Geometry.Lerp(b1, b2, ratio);

            return Geometry.Lerp(c0, c1, ratio);
        }

        /// <summary>
        /// Forces one update whatever the active flag, and leaves the bird inactive afterwards even
        /// if it was active before.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }

        private void SetPosition()
        {
            if (SubMenuMove != null)
            {
                // PauseMenuMoveWithOffset sets X to origX plus the page's CurrentOffsetX on each
                // update, so the bird's X has to go into origX.
                SubMenuMove.origX = Utility.Floor(pos.X);
            }
            else
            {
                self.X = Utility.Floor(pos.X);
            }

            self.Y = Utility.Floor(pos.Y);
        }
    }
}
