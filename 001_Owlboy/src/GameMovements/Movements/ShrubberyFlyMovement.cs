/*
 * Moves small flies that hover around a target sprite and cannot be hurt. Each update,
 * ShrubberyFlyMovement steers a fly toward the target's centre plus an offset. That offset is
 * re-rolled on a timer and shaped by a follow mode. ChangeTarget picks the target by name and
 * registers the fly with the target's animator. Flies following fruit flee, and are later killed,
 * when their fruit touches a ShrubFlyBarrier. FlySwarmBackground spawns decorative flies whose
 * ShrubberyFlyBackgroundMovement wanders around a fixed point instead of a sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class ShrubberyFlyMovement : BaseEnemyMovement
    {
        private TextureSprite sprTarget;
        public Vector2 pos;
        public Vector2 targetPos;
        public Vector2 velocity;
        /// <summary>
        /// Updates left until the offset is re-rolled. Starting at 1 makes the first active Update
        /// roll a fresh offset at once.
        /// </summary>
        private int changeTargetPosTimer;
        private FollowType followType;

        private int destroyTimer;

        private TextureSprite sprLight;
        private TextureSprite sprLightOverlay;
        private PulseLight light;
        private bool createLight;
        private Owlboy.LightMovements.DarknessControlMovement darknessControl;
        private bool fireFly;

        public ShrubberyFlyMovement(Level level, TextureSprite self, TextureSprite sprTarget, bool createLight = false) : base(level, self)
        {
            // Each axis starts at 1 plus a random amount, then gets a coin-flip sign.
            velocity.X = 1 + Utility.Randomize(2f);
            velocity.Y = 1 + Utility.Randomize(2f);

            int mX = Utility.Randomize(2);
            if (mX == 1)
                velocity.X = -velocity.X;

            int mY = Utility.Randomize(2);
            if (mY == 1)
                velocity.Y = -velocity.Y;

            pos = new Vector2(self.X, self.Y);
            this.sprTarget = sprTarget;

            // An offset from the target's centre, not a world position: the steering adds it to
            // sprTarget.CenterX and CenterY.
            targetPos = new Vector2(24 - Utility.Randomize(48), Utility.Randomize(16));
            changeTargetPosTimer = 1;
            followType = FollowType.None;

            self.AddAnimator(new LightweightAnimator(level, self, 9, 0.03f, false, true));
            this.createLight = createLight;

            // Registered as an enemy, but with no contact damage, no bullet collision and immunity
            // to punches, and HurtEnemy refuses every hit.
            enemyDamage = 0;
            bulletCollision = BulletCollisionType.Nothing;
            InvulnerableToPunch = true;
            //additional things
            self.spriteID = "shrubFly" + GameInfo.UniqueSpriteId;
            level.AddToEnemyList(self);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            return false;
        }

        /// <summary>
        /// Write-only access to the follow mode.
        /// </summary>
        public FollowType Follow { set { followType = value; } }

        public override void LoadAdditionalContent()
        {
            // Any level with a darkness control forces a light, even when the constructor's flag
            // was false.
            if (level.darknessControl != null)
            {
                darknessControl = level.darknessControl;
                createLight = true;
            }

            if (createLight)
            {
                
                // The light is a hidden sprite carrying a PulseLight with radius and target radius
                // both 32; Update moves it onto the fly each frame.
                sprLight = TextureSprite.CreateSprite(level, "Misc\\Lights\\spr_Light64_64x64", 64, 64, self.X, self.Y, self.Layer, true);
                sprLight.setOriginMiddle();
                sprLight.Visible = false;

                light = new PulseLight(level, sprLight, true);
                light.SetRadius(32);
                light.SetTargetRadius(32);
                sprLight.AddAnimator(light);
            }


            base.LoadAdditionalContent();
        }

        public LightSource Light { get { return light; } }

        public void Scatter()
        {
            changeTargetPosTimer = 20;

            int r = 32 + Utility.Randomize(16);
            // Angles of 180–360 degrees give a sine of zero or below, so the offset points toward
            // negative Y, 32 or more units out; r 40 at 270 degrees gives (0, −40). The next
            // re-roll, 20 updates later, replaces it unless the fly is fleeing.
            float d = Utility.ToRadians( 180 + Utility.Randomize(180));

            targetPos.X = (int)(r * Math.Cos(d));
            targetPos.Y = (int)(r * Math.Sin(d));
        }

        public void Kill()
        {

            // The sound and pixel burst play only when the fly is on screen.
            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("ShrubberyFlyKill", "eggbreak");
                level.effects.CreatePixelParticleEffect(self.X, self.Y, 5, 0f, 360f, 0, Color.White, 2f, 4f, 0.4f, 0.025f, 0f, 0);
            }

            // The light is detached from the darkness control before its sprite is destroyed, so
            // no removed source stays registered.
            if (light != null)
            {
                if (level.darknessControl != null)
                    level.darknessControl.RemoveLightSource(light);
                light.self.destroy();
            }
            self.destroy();
            
        }

        public void ChangeTarget(string targetName)
        {
            // Rebuilds the follow mode from the animators on the named sprite. Checks run in
            // order, so a later match overwrites an earlier mode. A StratoBush takes the fly
            // without changing the mode. A BushFruitSpawner swaps the target for its current fruit
            // before sprTarget is assigned.
            var sprNew =  level.storedSprites[targetName];
            
            followType = FollowType.None;
            // Reset first, so only fruit targets turn off-screen updating back on.
            self.UpdateOffscreen = false;

            var shrubbery = sprNew.GetAnimator<ShrubberyMovement>();

            if (shrubbery != null)
            {
                shrubbery.AddFly(this);
                followType = FollowType.Bush;
            }

            var hangVine = sprNew.GetAnimator<HangVine>();

            if (hangVine != null)
            {
                hangVine.AddFly(this);
                followType = FollowType.Hangvine;
            }

            var stratoBush = sprNew.GetAnimator<StratoBush>();

            

            if (stratoBush != null)
            {
                stratoBush.AddFly(this);
            }

            var bushFruit = sprNew.GetAnimator<BushFruit>();

            if (bushFruit != null)
            {
                followType = FollowType.Fruit;
                self.UpdateOffscreen = true;
            }

            var fruitSpawner = sprNew.GetAnimator<BushFruitSpawner>();

            if (fruitSpawner != null)
            {
                sprNew = fruitSpawner.GetCurrentFruit();
                followType = FollowType.Fruit;
                self.UpdateOffscreen = true;
            }

            sprTarget = sprNew as TextureSprite;

            // Checked on the final target. If its gnasher is already marked for deletion, the call
            // recurses onto nextFlyTarget and returns before registering with this feed point.
            var feedPoint = sprNew.GetAnimator<GnasherFeedPoint>();

            if (feedPoint != null)
            {
                followType = FollowType.GnasherFeedPoint;
                if (feedPoint.gnasher.self.ShouldDelete())
                {
                    this.ChangeTarget(feedPoint.nextFlyTarget);
                    return;
                }

                feedPoint.AddFly(this);
                sprTarget = sprNew as TextureSprite;
            }
        }

        public override void Update(Sprite parent)
        {
            // Nothing moves while inactive, but base.Update still runs at the end.
            if (active)
            {
                changeTargetPosTimer--;

                if (changeTargetPosTimer <= 0)
                {
                    // A fleeing fly keeps its far-away offset. Any other mode re-rolls a timer of
                    // 15 or more and an offset in a small box around the target, and the switch
                    // below then adjusts it.
                    if(followType != FollowType.Flee)
                    {
                        changeTargetPosTimer = 15 + Utility.Randomize(10);
                        targetPos = new Vector2(24 - Utility.Randomize(48), 8 - Utility.Randomize(16));
                    }

                    switch (followType)
                    {
                        case FollowType.Bush:
                            // Pushes the offset 32 units along the bush's angle minus 90 degrees,
                            // so the swarm follows the bush as it rotates.
                            Geometry.MoveInDirection(ref targetPos, 32, sprTarget.angle - Geometry.Rad(90));
                            break;

                        case FollowType.Hangvine:
                            // Hang vines hold the swarm 64 units lower.
                            targetPos.Y += 64;
                            break;

                        case FollowType.Fruit:
                            changeTargetPosTimer = 15;

                            // A fruit marked for deletion hands the swarm over to the hero.
                            if (sprTarget.ShouldDelete())
                            {
                                sprTarget = level.hero;
                                targetPos = level.hero.Pos + new Vector2(0, -32);
                                break;
                            }

                            // While following the hero, the re-roll waits 120 updates. If the hero
                            // carries a sprite with a BushFruit, that sprite becomes the target
                            // instead, with a 15-update timer.
                            if (sprTarget != level.hero)
                                break;

                            changeTargetPosTimer = 120;
                            
                            //target for fruit becomes currently carried sprite
                            if (level.heroMove.CarryingSprite != null)
                            {
                                var fruit = level.heroMove.CarryingSprite.TryGetAnimator<BushFruit>();

                                if (fruit.HasValue == true)
                                {
                                    
                                    changeTargetPosTimer = 15;
                                    sprTarget = level.heroMove.CarryingSprite as TextureSprite;
                                    break;
                                }
                            
                            }
                            break;

                        case FollowType.GnasherFeedPoint:
                            // Feed points use a longer timer and a box about twice as wide as the
                            // default one.
                            changeTargetPosTimer = 30 + Utility.Randomize(30);
                            targetPos = new Vector2(48 - Utility.Randomize(96), 48 - Utility.Randomize(96));
                            break;

                    }
                    
                }

                if (followType == FollowType.Fruit)
                {
                    // Fruit followers test their target against each registered barrier's first
                    // defined rectangle. A hit switches the fly to Flee with a 300-update
                    // countdown and an offset that drives the steering far toward negative Y.
                    List<ShrubFlyBarrier> list = level.GetInteractiveAnimators<ShrubFlyBarrier>();

                    foreach(var b in list)
                    {
                        
                        if(sprTarget.Intersects(b.self.definedRectangles[0]))
                        {
                            AudioManager.PlaySound("ShrubberyBeesScatter", "sndBeeDie", -16);

                            followType = FollowType.Flee;
                            destroyTimer = 300;

                            self.UpdateOffscreen = true;
                            targetPos = new Vector2(self.X, self.Y - 10000);
                        }
                    }
                }

                if (followType == FollowType.Flee)
                {
                    // After 300 fleeing updates the fly is killed.
                    destroyTimer--;
                    if(destroyTimer <= 0)
                    {
                        this.Kill();
                    }
                }

                // Per-axis steering: each update adds or subtracts 0.3 plus a random amount
                // depending on which side of the goal the fly is on, then clamps to ±4, so the fly
                // overshoots and oscillates around the goal. With pos.X 100 and a goal of 80 + 10
                // = 90, velocity.X drops.
                var cooef = 0.3f + Utility.Randomize(0.2f);

                if (pos.X > sprTarget.CenterX + targetPos.X)
                    velocity.X -= cooef;
                else
                    velocity.X += cooef;

                if (pos.Y > sprTarget.CenterY + targetPos.Y)
                    velocity.Y -= cooef;
                else
                    velocity.Y += cooef;


                velocity.X = velocity.X.Clamp(-4, 4);
                velocity.Y = velocity.Y.Clamp(-4, 4);

                pos += velocity;
                self.SetPosition(pos);

                if (sprLight != null)
                {
                    
                    if (fireFly)
                    {
                        if(level.ticks % 15 == 0)
                        {
                            self.Tint = self.Tint == Color.Yellow ? Color.Orange : Color.Yellow;

                            if (sprLightOverlay != null)
                                sprLightOverlay.Tint = self.Tint;
                        }

                        var closeSprites = level.enemySearcher.GetCloseSprites(self);
                        foreach(var s in closeSprites)
                        {
                            var dist = self.PointDistance(s);

                            if (dist < 32)
                            {
                                var e = s.TryGetAnimator<BaseEnemyMovement>();
                                if (e.HasValue)
                                {
                                    e.Value.HurtEnemy(0, "fireFly", this);
                                }
                            }
                        }
                    }

                    
                    // The light sprite is moved onto the fly each update.
                    sprLight.SetPosition(self.Position);

                    
                    if(sprLightOverlay != null)
                    {
                        sprLightOverlay.SetPosition(self.Position);
                        sprLightOverlay.DestinationRect = sprLight.DestinationRect;

                        sprLightOverlay.Alpha = (1 - darknessControl.self.Alpha) * 0.5f;



                    }

                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// None applies when the target has none of the recognised animators. Flee is set only by
        /// the barrier check and has no case in the re-roll switch.
        /// </summary>
        public enum FollowType
        {
            None,
            Fruit,
            Bush,
            Hangvine,
            GnasherFeedPoint,
            Flee,
        }
    }

    /// <summary>
    /// Registers itself as an interactor so that fruit-following flies find it through
    /// GetInteractiveAnimators; its sprite's first defined rectangle is the area that triggers
    /// fleeing.
    /// </summary>
    public class ShrubFlyBarrier : SpriteAnimator
    {
        public ShrubFlyBarrier(Level level, TextureSprite self) : base(level, self)
        {
            level.AddToInteractors(this);
        }
    }

    public class FlySwarmBackground : SpriteAnimator
    {
        private int numberOfFlies;
        private int offsetX;
        private int offsetY;

        public FlySwarmBackground(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            // args[0] is the fly count and must be present; args[1] and args[2] are optional X and
            // Y offsets from this sprite.
            numberOfFlies = Parse.AsInt(args[0]);

            if(args.Length > 1 && args[1].IsNotNull())
            {
                offsetX = Parse.AsInt(args[1]);
            }

            if (args.Length > 2 && args[2].IsNotNull())
            {
                offsetY = Parse.AsInt(args[2]);
            }
        }

        public override void LoadAdditionalContent()
        {
            var xPos = self.X;
            var yPos = self.Y;

            // Each fly starts at the offset point and stays anchored to it; this class keeps no
            // reference to the flies.
            for(int i = 0; i < numberOfFlies; i++)
            {
                var fly = TextureSprite.CreateSprite(level, "Effects\\sprParticle3_2x2_strip5", 2, 2, xPos + offsetX, yPos + offsetY, self.Layer, true);
                fly.AddAnimator(new ShrubberyFlyBackgroundMovement(level, fly, new Vector2(self.X + offsetX, self.Y + offsetY)));
            }

            base.LoadAdditionalContent();
        }
    }

    public class ShrubberyFlyBackgroundMovement : SpriteAnimator
    {
        public Vector2 origPos;
        public Vector2 pos;
        public Vector2 targetPos;
        public Vector2 velocity;
        private int changeTargetPosTimer;

        public ShrubberyFlyBackgroundMovement(Level level, TextureSprite self, Vector2 origPos) : base(level, self)
        {
            // Starting speed is 0.3 plus a random amount, with a coin-flip sign per axis; the
            // first re-roll waits 90 or more updates.
            velocity.X = 0.3f + Utility.Randomize(0.2f);
            velocity.Y = 0.3f + Utility.Randomize(0.2f);

            if (Utility.Randomize(2) == 0)
                self.IsFlipped = true;

            int mX = Utility.Randomize(2);
            if (mX == 1)
                velocity.X = -velocity.X;

            int mY = Utility.Randomize(2);
            if (mY == 1)
                velocity.Y = -velocity.Y;

            this.origPos = origPos;
            pos = new Vector2(self.X, self.Y);

            targetPos = new Vector2(24 - Utility.Randomize(48), Utility.Randomize(16));
            changeTargetPosTimer = 90 + Utility.Randomize(90);
            self.AddAnimator(new LightweightAnimator(level, self, 5, 0.03f, false, true));
        }

        public void Scatter()
        {
            // Same scatter as in ShrubberyFlyMovement: an offset 32 or more units out toward
            // negative Y, replaced by the next re-roll after 20 updates.
            changeTargetPosTimer = 20;

            int r = 32 + Utility.Randomize(16);
            float d = Utility.ToRadians(180 + Utility.Randomize(180));

            targetPos.X = (int)(r * Math.Cos(d));
            targetPos.Y = (int)(r * Math.Sin(d));
        }

        public override void Update(Sprite parent)
        {
            if(active)
            {
                changeTargetPosTimer--;

            if(changeTargetPosTimer <= 0)
            {
                // Later re-rolls come every 10 or more updates, with offsets in a small box around
                // origPos.
                changeTargetPosTimer = 10 + Utility.Randomize(15);
                targetPos = new Vector2(12 - Utility.Randomize(24), 4 - Utility.Randomize(8));
            }

            // Each axis velocity moves 0.2 per update toward +1 or −1, depending on which side of
            // origPos plus targetPos the fly is on. Turning fully from +1 to −1 takes 10 updates,
            // and speed settles at 1.
            var accel = 0.2f;
            var dirX = 1f;
            var dirY = 1f;

            if (pos.X > origPos.X + targetPos.X)
                dirX = -1f;

            if (pos.Y > origPos.Y + targetPos.Y)
                dirY = -1f;

                velocity.X = velocity.X.StepTowards(accel, dirX);
                velocity.Y = velocity.Y.StepTowards(accel, dirY);

                pos += velocity;
                self.SetPosition(pos);
        }

            base.Update(parent);
        }

       
    }
}
