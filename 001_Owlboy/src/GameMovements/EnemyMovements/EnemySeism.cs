/*
 * Hovering enemy that bobs around its spawn height and drops under gravity when the hero is
 * beneath it or when it is shot, then climbs back to where it started. _shotTimer and
 * _flyingBackUp hold the state: hover while the timer is zero and no climb is running, fall while
 * the timer counts down from 200, then rise 1 px per frame back to _origY. The gravity animator is
 * attached in the constructor but is active only during the fall, and the ScriptedMovement is
 * ticked only while hovering. The hero takes contact damage only during the fall.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemySeism : BaseEnemyMovement, IAnimationController
    {
        /// <summary>
        /// Sine phase for the hover bob; it grows by 0.15 per hovering frame and gives an offset of
        /// at most 2 px.
        /// </summary>
        private float _flapStep;
        /// <summary>
        /// Spawn height, used as the bob baseline and as the target of the climb back up.
        /// </summary>
        private int _origY;
        /// <summary>
        /// Frames left of the white damage flash.
        /// </summary>
        private int _flashingDelay;
        /// <summary>
        /// Zero means hovering or climbing; Fall sets 200, and the climb starts when it counts back
        /// down to zero.
        /// </summary>
        private int _shotTimer;
        private bool _flyingBackUp;
        private readonly Gravity _gravity;
        private readonly ScriptedMovement _script;

        public EnemySeism(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            _gravity = MovementCreator.CreateGravityMovement(self, level);
            _script = new ScriptedMovement(level, self, _gravity, args, this);
            self.setOriginMiddle();
            self.collisionDefinition = new Microsoft.Xna.Framework.Rectangle(-16, -20, 32, 32);
            _origY = self.Y;
            // Detectors are sized from the collision box, so this must follow the
            // collisionDefinition assignment.
            _gravity.SetDetectors(self.collisionDefinition);
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Microsoft.Xna.Framework.Color.White);
            self.SpriteRenderer.shader.LoadEffect();
            // Shader is loaded but left off until CheckDamageFlash turns it on.
            self.SpriteRenderer.SetUseEffect(false);
            _gravity.active = false;
            self.AddAnimator(_gravity);
        }

        /// <summary>
        /// Empty: this class supplies no animation changes to the ScriptedMovement that holds it as
        /// its controller.
        /// </summary>
        public void RestoreAnimation()
        {
        }

        public void PlayWalkingAnimation()
        {
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (_shotTimer == 0 && !_flyingBackUp)
                {
                    _script.Tick();
                    // Y is recomputed from _origY rather than accumulated, so the bob cannot
                    // drift; at _flapStep = π/2 the sprite is 2 px below the baseline.
                    self.Y = (int) (_origY + Math.Sin(_flapStep) * 2.0);
                    _flapStep += 0.15f;
                    TextureSprite hero = level.hero;
                    // The hero must be lower on screen and strictly within 20 px horizontally of
                    // this enemy.
                    if (hero.Y > self.Y && hero.X > (self.X - 20) && hero.X < (self.X + 20))
                    {
                        Fall();
                    }
                }
                else if (!_flyingBackUp)
                {
                    _shotTimer--;

                    // After 200 frames of falling, gravity is switched off and the climb back
                    // begins.
                    if (_shotTimer == 0)
                    {
                        _flyingBackUp = true;
                        _gravity.active = false;
                    }
                }
                else if (self.Y > _origY)
                {
                    self.Y--;
                }
                else
                {
                    _flyingBackUp = false;
                }

                level.col.CheckBottom(self, _gravity, null);

                // Hurts the hero only while gravity is on, gravity's collision flag 3 is clear,
                // and the two boxes overlap.
                if (_gravity.active && !_gravity.collision[3] && self.collisionRect.Intersects(level.hero.collisionRect))
                {
                    level.heroMove.HurtPlayer(40, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
                }

                CheckDamageFlash();
            }
        }

        /// <summary>
        /// A hit while _shotTimer is zero (hovering or climbing) triggers a fall and a 20-frame
        /// flash unless one is already running; every hit is still passed to the base handler.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (_shotTimer == 0)
            {
                Fall();

                if (_flashingDelay == 0)
                {
                    _flashingDelay = 20;
                }
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// Public, so other code can also drop the enemy; it cancels any climb and restarts the
        /// 200-frame fall.
        /// </summary>
        public void Fall()
        {
            _flyingBackUp = false;
            _shotTimer = 200;
            _gravity.active = true;
        }

        /// <summary>
        /// Turns the solid-color effect on for each remaining flash frame and off once the delay
        /// reaches zero.
        /// </summary>
        private void CheckDamageFlash()
        {
            if (_flashingDelay > 0)
            {
                _flashingDelay--;
                self.SpriteRenderer.SetUseEffect(true);
                return;
            }
            self.SpriteRenderer.SetUseEffect(false);
        }
    }
}
