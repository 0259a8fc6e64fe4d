/*
 * A pooled falling hazard that drops, lands, fades out and then returns itself to its spawner.
 * Place resets its state from the sprite's current position and adds it to the enemy list. Update
 * then moves it down with growing speed and hurts the hero on contact. After a set number of
 * frames it switches to lying once it reaches an obstacle, and while lying it fades and can be
 * knocked away by a bullet. Either end, dropping below the camera or fading out, destroys the
 * sprite, and OnDestroy hands it back through Requeue, so Place must run again before it is
 * reused.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements {
    public class CeilingDeath : BaseEnemyMovement, IRecycler {
        /// <summary>
        /// Only the Y part is used, as the top falling speed: from the 2 set in Place, speed grows
        /// by GRAVITY each frame and reaches 8 after 75 frames.
        /// </summary>
        private readonly Vector2 FALL_VELOCITY = new Vector2(0, 8f);
        private const float GRAVITY = 0.08f;
        /// <summary>
        /// Frames after Place during which obstacles are ignored, so an obstacle at the starting
        /// point does not stop the fall at once.
        /// </summary>
        private const int MAX_FALL_DURATION = 60;
        
        private enum Action {
            Falling, Lying
        }

        private readonly CeilingDeathSpawner creator;

        private Vector2 pos;
        private Vector2 velocity;

        private bool smacked;
        private int destroyDelay;

        private Action currentAction;
        
        public CeilingDeath(Level level, TextureSprite self, CeilingDeathSpawner creator)
        : base(level, self) {
            this.creator = creator;

            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();
            
            self.Tint = Color.Black;
            self.spriteID = GameInfo.UniqueSpriteId;
            
            
            self.Shader = new MaskShader(
                _spriteHandler,
                self,
                new Mask(_spriteHandler, "Masks\\ParticleMask_32x32_strip4", 4, GamedevUtility.Utility.Randomize(3))
            );
            self.UseEffect = true;
            
            currentAction = Action.Falling;
        }

        public override void bulletDamage(
            BulletMovement bullet,
            Sprite parent,
            int damage,
            bool isProjectile,
            LightweightBullet newBullet = null
        ) {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // Hits only matter once it has landed. It is then launched at speed 4 on a diagonal
            // chosen by which side of it the hero stands, and it arcs away under its own gravity
            // in Update.
            if (currentAction == Action.Lying) {
                self.UseEffect = true;
                smacked = true;
                velocity = level.hero.X < self.X ? Geometry.ToVector(4f, -Geometry.Rad(45)) : Geometry.ToVector(4f, -Geometry.Rad(135));
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            switch (currentAction) {
                case Action.Falling:
                    // Position moves by the old speed before the speed steps up, so the first
                    // frame after Place moves exactly 2 pixels.
                    pos.Y += velocity.Y;
                    velocity.Y = GamedevUtility.Utility.StepTowards(velocity.Y, GRAVITY, FALL_VELOCITY.Y);

                    self.SetPosition(pos);

                    if (self.CollidesWith(level.hero)) {
                        level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
                    }

                    destroyDelay--;
                    
                    // Landing needs both the delay to have run out and an obstacle at the centre
                    // point. Until then it keeps falling through anything.
                    if (destroyDelay <= 0 && level.col.HasObstacle((int)pos.X, (int)pos.Y)) {
                        currentAction = Action.Lying;
                    }

                    // Anything that falls past the bottom of the camera is destroyed, which also
                    // requeues it.
                    if (self.DestinationRect.Y > level.cam.Bottom()) {
                        self.destroy();
                    }
                    break;
                
                case Action.Lying:
                    if (smacked) {
                        // A knocked piece falls with 0.16 per frame of gravity, twice the falling
                        // rate, so its arc drops quickly.
                        velocity.Y += 0.16f;
                        pos += velocity;
                        self.SetPosition(pos);
                    }
                    
                    // Fading at 0.01 per frame takes about 100 frames from full alpha, whether or
                    // not it was knocked away.
                    self.Alpha -= 0.01f;
                    if (self.Alpha < 0) {
                        self.destroy();
                    }
                    break;
            }
        }

        public override void OnDestroy(Sprite parent) {
            base.OnDestroy(parent);
            
            Requeue();
        }

        /// <summary>
        /// Reads the sprite's position as its start point, so the spawner must move the sprite
        /// before calling this.
        /// </summary>
        public void Place() {
            currentAction = Action.Falling;
            smacked = false;
            velocity = new Vector2(0, 2f);
            pos = self.Pos;
            self.Alpha = 1f;
            destroyDelay = MAX_FALL_DURATION;

            // Added again on every placement, because each destroy is followed by a requeue.
            level.AddToEnemyList(self);
        }

        public void Requeue()
            => creator.Requeue(this);
    }
}
