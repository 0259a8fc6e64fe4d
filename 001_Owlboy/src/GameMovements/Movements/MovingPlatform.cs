/*
 * Runs a platform that sits still until the hero slows an attached cog to a stop with spin
 * attacks; it then plays a short activation sequence and moves along a scripted path. The nested
 * Cog tracks the slowdown and raises Activated. MovingPlatform.Update watches that flag for its
 * change to true and locks hero input for 120 ticks. After that it ticks the ScriptedMovement each
 * frame and passes its speed on as hero momentum. The cog sprite is pinned to the platform every
 * tick, and Moved counts moving ticks for the blade offset.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class MovingPlatform : SpriteAnimator, IBladeOffsetProvider
    {
        private HeroMomentumManager heroMomentum;
        private ScriptedMovement script;
        private Cog cog;
        private bool moving;
        private bool cogActiveLast;
        private bool activating;
        private Option<string> eventName;

        public MovingPlatform(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            eventName = args.GetMaybe<string>("event");
            eventName.Try(AddEvent);
            // The cog sprite starts at the platform's position, rotated a quarter turn with its
            // origin at the middle left.
            TextureSprite cogSprite = TextureSprite.CreateSprite(level, "Levels\\Level1\\lab-cogsbottom", 112, 80, self.X, self.Y, self.Layer, true);
            cogSprite.setOriginMidLeft();
            cogSprite.angle = -Geometry.Rad(90);
            cogSprite.spriteID = self.spriteID + "'s son: The Great Cog";
            cog = new Cog(level, cogSprite);
            cogSprite.AddAnimator(cog);
            // The platform registers as a solid obstacle using its own collision box.
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            self.ObstacleEnabled = true;
            level.AddToObstacleList(self);
            script = new ScriptedMovement(level, self, args.GetScriptKeys().ToArray());
            heroMomentum = new HeroMomentumManager(level, self);
            self.UpdateOffscreen = true;
        }

        public float Moved { get; private set; }

        public float Offset
        {
            get { return Moved; }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            int moveStep = 0;
            // Runs on the rising edge only: cogActiveLast, updated at the end of Update, makes
            // this block run once.
            if (cog.Activated && !cogActiveLast)
            {
                AudioManager.SetTimedSound("MovingPlatformMachineStat", "machine_start", 100);
                level.CutsceneManager.RequestCutsceneBars("movingplatform");
                level.heroMove.InputDisabled.AddRequest("movingplatform");
                level.heroMove.horizontalSpeed = 0f;
                activating = true;
                eventName.Try(StartEvent);
                // The input lock and cutscene bars requested here are cancelled in StartMoving,
                // after the 120-tick delay.
                self.AddAnimator(new DelayedAction(level, self, 120, StartMoving));
            }
            if (activating)
            {
                TextureSprite hero = level.hero;
                bool attacking = level.heroMove.attackAnimationActive;
                // During the delay, a hero left of the cog is pulled right at 3 px per tick toward
                // 20 px left of the cog, unless the hero is mid-attack.
                if (hero.X < cog.self.X && !attacking)
                {
                    hero.X = GamedevUtility.Utility.StepTowards(hero.X, 3, cog.self.X - 20);
                }
            }
            if (moving)
            {
                // Only speeds above 2 are passed on as hero momentum; slower movement passes 0.
                if (script.MoveSpeed > 2f)
                {
                    heroMomentum.CustomMomentumThisTick(script.MoveSpeed);
                }
                else
                {
                    heroMomentum.CustomMomentumThisTick(0f);
                }
                script.Tick();
                moveStep++;
            }
            // The cog is pinned after script.Tick, so it follows the platform's new position.
            cog.self.X = self.X;
            cog.self.Y = self.Y;
            // Moved grows by one per moving tick, not by distance travelled.
            Moved += moveStep;
            cogActiveLast = cog.Activated;
        }

        private void StartMoving()
        {
            level.heroMove.InputDisabled.CancelRequest("movingplatform");
            level.CutsceneManager.CancelCutsceneBarRequest("movingplatform");
            moving = true;
            activating = false;
            level.cam.SetShakeAmount(5f, 0.2f);
            AudioManager.PlaySound("MovingPlatformStartMoving", "sndBoulderLand");
        }

        private bool HeroJumpedOff
        {
            get { return moving && level.hero.Y > self.Y; }
        }

        /// <summary>
        /// Hero spin attacks cut animSpeed to a fifth, at most once per 30 ticks, while it creeps
        /// back toward 1 by 0.0005 per tick; once below 0.01 the cog activates for good. With
        /// exactly 30 ticks between hits the values run 1 → 0.2, then 0.215 → 0.043, 0.058 →
        /// 0.0116, and 0.0266 → 0.0053, so the fourth hit activates it.
        /// </summary>
        private class Cog : BaseEnemyMovement
        {
            private TextureSpriteAnimator cogAnim;
            private float animSpeed;
            private int cooldown;

            public Cog(Level level, TextureSprite self) : base(level, self)
            {
                animSpeed = 1f;
                FollowTarget follow = new FollowTarget(level, self, self, 0, 0, -100);
                self.AddAnimator(follow);
                self.SetCollisionDefinition(-20, -60, 40, 40);
                self.Shader = new FullColorShader(_spriteHandler, Color.White);
                self.Shader.LoadEffect();
                cogAnim = self.CreateAnimations(level, 1, false);
                self.DefineAnimation(10, -1, 0, 0.02f, -1, "");
                level.AddToEnemyList(self);
            }

            public bool Activated { get; private set; }

            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
            {
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
                if (bullet.bulletType == BulletType.HeroSpinAttack && cooldown == 0)
                {
                    cooldown = 30;
                    List<Color> particleColors = new List<Color> { Color.White, Color.Yellow, Color.Wheat };
                    animSpeed -= animSpeed * 0.8f;
                    flashDelay = 7;
                    CreateHitSteamEffect(self.X, self.Y, (float)Rad.Random, 20f, 5, 0, null, 99999, -1f);
                    CreatePixelParticle(self.X, self.Y, (float)Rad.Random, 180f, 10, 0, particleColors);
                }
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                {
                    return;
                }
                // The animation runs only while the cog is slowed below full speed.
                cogAnim.active = animSpeed < 1f;
                cogAnim.setAnimationSpeed(0, animSpeed);
                if (!ShouldActivate)
                {
                    animSpeed = GamedevUtility.Utility.StepTowards(animSpeed, 0.0005f, 1f);
                }
                else
                {
                    Activated = true;
                    InvulnerableToPunch = true;
                }
                // Activated is never cleared, so from then on the cog ends every tick at speed
                // 0.02.
                if (Activated)
                {
                    animSpeed = 0.02f;
                }
                if (cooldown > 0)
                {
                    cooldown--;
                }
            }

            private bool ShouldActivate
            {
                get { return animSpeed < 0.01f; }
            }
        }
    }
}
