/*
 * Moves a spore pod toward a target point and pops it when it arrives, when it touches the hero or
 * the gunner, or after a hero melee hit launches it and its speed runs out. When launched,
 * launchSpeed moves it in a straight line first each update. After that, a playing pop animation
 * only waits to destroy the sprite. An unpunched pod steers toward posTarget and checks contact.
 * Damage to the hero goes through HurtPlayer, not enemyDamage, which is set to 0.
 */
using System;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SporeDudMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Slots of AnimationCreator.CreateSporeAnims: 0 idle, 1 the pop.
        /// </summary>
        private enum MonochromePodAnims
        {
            IDLE,
            EXPLODE
        }

        private TextureSpriteAnimator anims;
        private Vector2 pos;
        private Vector2 posTarget;
        public Vector2 velocity;
        private float maxVerticalVelocity;
        private float maxHorizontalVelocity;
        /// <summary>
        /// -1 means not launched; the launch block runs only while this is above 0.
        /// </summary>
        private float launchSpeed = -1;
        private float launchAngle;
        private bool punched;
        /// <summary>
        /// Frames of flash effect left, stepped down by 1 each update.
        /// </summary>
        private int flashingDelay;

        public SporeDudMovement(Level level, TextureSprite self, Vector2 positionTarget) : base(level, self)
        {
            anims = AnimationCreator.CreateSporeAnims(_spriteHandler, self);
            enemyDamage = 0;
            pos = self.Position.AsVector2();
            posTarget = positionTarget;
            velocity = new Vector2(0, 0);
            // Random limits per pod: vertical speed 0.5 to 1.5 and horizontal acceleration 0.01 to
            // 0.03, so pods in a group drift at different rates.
            maxVerticalVelocity = 0.5f + (float)(GameInfo.random.NextDouble() * 1.0);
            maxHorizontalVelocity = 0.01f + (float)(GameInfo.random.NextDouble() * 0.02f);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            flashingDelay = flashingDelay.StepTowards(1, 0);

            self.SpriteRenderer.SetUseEffect(flashingDelay > 0);

            // After a punch, speed 6 drops by 0.2 per update. The pod travels about 30 updates
            // along launchAngle, then the paused animator is switched back on and the pop starts.
            if (launchSpeed > 0)
            {
                launchSpeed -= 0.2f;
                if (launchSpeed <= 0)
                {
                    launchSpeed = 0;
                    anims.active = true;
                    anims.setAnimation((int)MonochromePodAnims.EXPLODE, false, 0);
                }

                velocity.X = (float)(launchSpeed * Math.Cos(launchAngle));
                velocity.Y = (float)(launchSpeed * Math.Sin(launchAngle));

                pos += velocity;

                parent.X = (int)pos.X;
                parent.Y = (int)pos.Y;
            }

            // Once the pop animation has finished the sprite is destroyed; no steering or contact
            // checks run while it plays.
            if (anims.CurrentAnimation == (int)MonochromePodAnims.EXPLODE)
            {
                if (anims.AnimationFinished)
                    parent.destroy();
            }
            else if (!punched)
            {
                // Horizontal speed grows by maxHorizontalVelocity per update toward the target's
                // side, held near ±3. Vertical speed changes by 0.1 per update and is held near
                // ±maxVerticalVelocity.
                if (posTarget.X < pos.X)
                {
                    if (velocity.X > -3)
                        velocity.X -= maxHorizontalVelocity;
                }
                else
                {
                    if (velocity.X < 3)
                        velocity.X += maxHorizontalVelocity;
                }

                if (posTarget.Y < pos.Y)
                {
                    if (velocity.Y > -maxVerticalVelocity)
                        velocity.Y -= 0.1f;
                }
                else
                {
                    if (velocity.Y < maxVerticalVelocity)
                        velocity.Y += 0.1f;
                }

                pos += velocity;

                parent.X = (int)pos.X;
                parent.Y = (int)pos.Y;

                // The pod pops once it passes the target's Y in the direction it is moving; X
                // plays no part in deciding arrival.
                if (velocity.Y < 0 && pos.Y < posTarget.Y)
                {
                    velocity.X = 0;
                    velocity.Y = 0;
                    anims.setAnimation((int)MonochromePodAnims.EXPLODE, false, 0);
                    playSoundPop();
                }

                if (velocity.Y > 0 && pos.Y > posTarget.Y)
                {
                    velocity.X = 0;
                    velocity.Y = 0;
                    anims.setAnimation((int)MonochromePodAnims.EXPLODE, false, 0);
                    playSoundPop();
                }

                PlatformMovement hero = level.heroMove;

                // If the hero is playing melee or meleeLoop, the pod is sent off at a random
                // whole-degree angle and deals no damage. Otherwise HurtPlayer decides, and the
                // pod pops only if that call returns true.
                if (parent.collisionRect.Intersects(hero.self.collisionRect))
                {
                    if (hero.animator.IsAnimationPlaying("melee",
                        "meleeLoop"))
                    {
                        launchAngle = MathHelper.ToRadians(GameInfo.random.Next(360));
                        launchSpeed = 6;
                        velocity.X = (float)(launchSpeed * Math.Cos(launchAngle));
                        velocity.Y = (float)(launchSpeed * Math.Sin(launchAngle));
                        punched = true;
                        flashingDelay = 12;
                        // The animator is paused so the pod keeps its frame while flying; the
                        // launch block switches it back on.
                        anims.active = false;
                        playSoundPop();
                        AudioManager.PlaySound("SporeDudDestroy", "punch");
                    }
                    else if (hero.HurtPlayer
                        (20, true, false, true, 30, null,
                        30, 0, 0, 0, false, "sndHit", false))
                    {
                        velocity.X = 0;
                        velocity.Y = 0;
                        hero.gravity.force = 0;
                        anims.setAnimation((int)MonochromePodAnims.EXPLODE, false, 0);
                        playSoundPop();
                        AudioManager.PlaySound("SporeDudHitHero", "punch");
                    }
                }

                // Touching the gunner teleports the gunner away and hurts the hero, whatever the
                // hero is doing.
                if (level.sprGunner != null &&
                    parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                {
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                    velocity.X = 0;
                    velocity.Y = 0;
                    level.heroMove.HurtPlayer
                        (20, true, false, true, 30, null,
                        30, 0, 0, 0, false, "sndHit", false);
                    level.heroMove.gravity.force = 0;
                    anims.setAnimation((int)MonochromePodAnims.EXPLODE, false, 0);
                    playSoundPop();
                    AudioManager.PlaySound("SporeDudHitGunner", "punch");
                }
            }
        }

        public void playSoundPop()
        {
            // Only pods inside the camera view make a sound. NextDouble stays below 1, so the cast
            // gives 0, 1 or 2 and one of three cork sounds plays.
            if (level.cam.IsInCurrentView(self.X, self.Y))
            {
                switch ((int)(GameInfo.random.NextDouble() * 3))
                {
                    case 0: AudioManager.PlaySound("SporeDudPlaySoundPop", "sndCork01"); break;
                    case 1: AudioManager.PlaySound("SporeDudPlaySoundPop", "sndCork02"); break;
                    case 2: AudioManager.PlaySound("SporeDudPlaySoundPop", "sndCork03"); break;
                }
            }
        }
    }
}
