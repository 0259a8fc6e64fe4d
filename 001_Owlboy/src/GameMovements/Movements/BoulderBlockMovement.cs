/*
 * A breakable blocker that fills a block of level collision cells, taken from its first map-editor
 * rectangle, and clears them when it breaks. Break is reached through HurtEnemy with the "explode"
 * action or directly from a rolling boulder. It marks the block broken, clears its cells and
 * starts a short countdown. Update runs the countdown, then spawns debris, records a level flag,
 * removes the block from the level lists and starts its optional event. The flag is keyed by level
 * file name and sprite ID, and the constructor checks it first, so a block destroyed earlier is
 * removed at once on later loads. Hit plays sounds, flashes the block red and shakes it.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// IgnoreAim always returns true, and HurtEnemy reacts only to the "explode" action.
    /// </summary>
    public class BoulderBlockMovement : SpriteAnimator, IShootable
    {
        /// <summary>
        /// Set by Break and never cleared here. Break and HurtEnemy check it, so a second explosion
        /// or boulder cannot restart the countdown or move the debris origin.
        /// </summary>
        public bool broken;

        /// <summary>
        /// Holds grid cells, not a size: X and Y are the left and top cell, and Width and Height
        /// are the right and bottom pixel edges divided by 16. Example: a rectangle at 32,48 sized
        /// 64x32 gives X=2, Y=3, Width=6, Height=5.
        /// </summary>
        private Rectangle collisionArea;

        /// <summary>
        /// Updates left before the block is removed, where zero means no removal is pending. Break
        /// sets it to 3 and Hit's zero branch sets it to 60.
        /// </summary>
        private int destroyTimer;

        /// <summary>
        /// Position of the sprite that broke the block; CreateBreakEffect throws fragments away
        /// from that side.
        /// </summary>
        private Vector2 explosionPos;

        /// <summary>
        /// Starts at 3, and Hit sets it back to 3 on any hit that leaves it above zero.
        /// </summary>
        private int hp;

        private ShakerMovement shaker;

        // Hit Effect timer
        private int flashDelay;

        public bool IgnoreAim
        {
            get { return true; }
        }

        /// <summary>
        /// Event name from args[0], registered with the level in the constructor and started once
        /// the block is removed.
        /// </summary>
        private string eventOnDestroy;

        public BoulderBlockMovement(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            // A null rectangle list throws; only the first rectangle supplies the collision cells.
            if (self.definedRectangles == null)
                throw new ArgumentException("Define rectangle in MapEditor for " + self.spriteID + " collisions");

            // Destroys the block if its flag is already set
            if (level.Flags[level.fileName + "Blocker" + self.spriteID] == 1)
            {
                // Returning before collisions, shader and shaker are set up means an
                // already-broken block never fills its cells again.
                self.destroy();
                return;
            }

            collisionArea = new Rectangle(self.definedRectangles[0].Left / 16, self.definedRectangles[0].Top / 16,
                self.definedRectangles[0].Right / 16, self.definedRectangles[0].Bottom / 16);
            AddCollisions();
            hp = 3;

            // Solid-colour shader used for the flash; it starts white and Hit recolours it red.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();

            // The shaker runs as an animator on this sprite, and Hit sets its shake amount.
            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);

            // Destroy
            if (args.Length != 0 && !Utility.IsNull(args[0]))
            {
                // Reached only for an args[0] that Utility.IsNull accepts; otherwise
                // eventOnDestroy stays null and removal starts no event.
                eventOnDestroy = args[0];
                LevelCreator.AddEvent(level, eventOnDestroy);
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            // Clears the collision cells on every destruction, including removals that never went
            // through Break.
            RemoveCollisions();
            base.OnDestroy(parent);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // flashDelay is stepped here each update, and the flash effect stays on only while it
            // is above zero.
            flashDelay = Utility.StepTowards(flashDelay, 1, 0);
            self.TexRenderer.SetUseEffect(flashDelay > 0);
            // On the update this countdown reaches zero, the block spawns debris, is destroyed and
            // leaves both level lists, so rolling boulders no longer find it in
            // interactiveObjectList.
            if (destroyTimer > 0)
            {
                destroyTimer--;
                if (destroyTimer <= 0)
                {
                    CreateBreakEffect(explosionPos);
                    self.destroy();
                    level.boulderBlockList.Remove(this);
                    level.interactiveObjectList.Remove(this);

                    // Event ends when destroyed, no need for EndEvent
                    if (!Utility.IsNull(eventOnDestroy))
                        StartEvent(eventOnDestroy);
                }
            }
        }

        public void AddCollisions()
        {
            // Passes the start cell and the stored end cells to the level; RemoveCollisions later
            // clears from the same stored values.
            int gridY = collisionArea.Y;
            int gridX = collisionArea.X;
            int maxX = collisionArea.Width;
            int maxY = collisionArea.Height;
            level.AddCollision(gridX, gridY, maxX, maxY);
        }

        public void RemoveCollisions()
        {
            // Both bounds are inclusive, and the collision array is indexed [row, column]. With
            // X=2, Y=3, Width=6, Height=5 this clears rows 3 to 5 in columns 2 to 6.
            for (int i = collisionArea.Y; i <= collisionArea.Height; i++)
            {
                for (int j = collisionArea.X; j <= collisionArea.Width; j++)
                {
                    level.collisions[i, j] = null;
                }
            }
        }

        public void Hit()
        {
            // The zero branch tints red, flashes, clears the cells and schedules removal 60
            // updates later. Otherwise the block flashes red, shakes and has hp set back to 3.
            hp--;
            if (hp <= 0)
            {
                AudioManager.PlaySound("boulderBlockDeath", "sndEnemyDeath");
                shaker.SetShakeAmount(6, 0f);
                (self.SpriteRenderer.shader as FullColorShader).SetColor(Color.Red);
                flashDelay = 7;
                RemoveCollisions();
                destroyTimer = 60;
            }
            else
            {
                (self.SpriteRenderer.shader as FullColorShader).SetColor(Color.Red);
                hp = 3;
                flashDelay = 7;
                AudioManager.PlaySound("boulderBlockHit", "sndEnemyDeath");
                shaker.SetShakeAmount(6, 0f);
            }
        }

        public void Break(TextureSprite other)
        {
            // The broken guard makes Break act once; repeated calls keep the first explosion
            // position and the 3-update countdown.
            if (!broken)
            {
                broken = true;
                explosionPos.X = other.X;
                explosionPos.Y = other.Y;
                self.SpriteRenderer.SetUseEffect(true);
                destroyTimer = 3;
                RemoveCollisions();
            }
        }

        public void CreateBreakEffect(Vector2 explosionPos)
        {
            // The flag is set before the visibility check, so the removal persists even when the
            // break happens out of view.
            level.Flags[level.fileName + "Blocker" + self.spriteID] = 1;
            // If it's within the player's vicinity, then it can shake the screen and create the block fragments.
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                level.cam.SetWildShake(6, 0.5f);
                // Fifteen small explosions go at random points inside the collision rectangle,
                // then ten fragments are thrown.
                for (int i = 0; i < 15; i++)
                {
                    level.effects.CreateSmallExplosion(self.collisionRect.RandomPos(), self.Layer);
                }
                for (int i = 0; i < 10; i++)
                {
                    TextureSprite particle = new TextureSprite(_spriteHandler, "levels\\dungeon2\\particleBoulder01", 14, 21);
                    particle.SpriteRenderer.loadTexture();
                    particle.setOriginMiddle();
                    particle.zOrder = int.MaxValue - 1;
                    particle.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
                    FadeOutAndDestroy particleFade = new FadeOutAndDestroy(_spriteHandler, 0.025f, particle);
                    particleFade.delaySteps = 15;
                    particle.AddAnimator(particleFade);
                    level.spriteLayer.AddSprite(particle);
                    // Offsets run from -25 to +24 pixels, since Next(50) returns 0 to 49.
                    particle.X = self.X - 25 + GameInfo.random.Next(50);
                    particle.Y = self.Y - 25 + GameInfo.random.Next(50);
                    ParticleMovement move = new ParticleMovement(level, particle, true, 0f, 0f, 0f, 0.12f);

                    // Fragments fly away from the breaker: an explosion right of the block sends
                    // them left with negative speed and spin. When HurtEnemy breaks the block with
                    // its own sprite, the positions are equal and they go right. Spin magnitude is
                    // 2 up to 5.
                    if (explosionPos.X > self.X)
                    {
                        move.hspeed = -(4 + Utility.Random(3));
                        move.rotateSpeed = -(float)(2 + 3 * GameInfo.random.NextDouble());
                    }
                    else
                    {
                        move.hspeed = 4 + Utility.Random(3);
                        move.rotateSpeed = (float)(2 + 3 * GameInfo.random.NextDouble());
                    }


                    // Upward start between -2 and -3, pulled back by gravity 0.2, with horizontal
                    // friction 0.1.
                    move.vspeed = -2 - (float)(1 * GameInfo.random.NextDouble());
                    move.gravity = 0.2f;
                    move.frictionX = 0.1f;
                    particle.AddAnimator(move);
                }
                // Skipped while the landing sound is already playing, so several blocks breaking
                // together do not stack it.
                if (!AudioManager.isSoundPlaying("sndBoulderLand"))
                {
                    AudioManager.PlaySound("boulderBlockLand", "sndBoulderLand");
                }
            }
        }

        public BulletCollisionType bulletCollision { get; private set; }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // Any other action is ignored. The breaker's sprite sets the debris direction, and the
            // block's own sprite is used when no animator is given.
            if(action == "explode")
            {
                if (!broken)
                {
                    if(otherMovement != null)
                    {
                        Break(otherMovement.self);
                    }
                    else
                    {
                        Break(self);
                    }
                }
            }
            return false; // Dont broadcast explode event to animators with WarpBlockEnum.Enemy, go to animators with WarpBlockEnum.Explosion
        }
    }
}
