/*
 * Runs a snake enemy made of a head (self) and ten body sprites: a tail end and nine mid-sections.
 * They are linked by a ChainMovement that this class ticks by hand. Update does nothing until
 * moving is set, and moving and the launch timers are driven by subclasses such as
 * VentSnakeJumperArced. While moving, each frame ticks the chain, fires a one-shot dash sound and
 * dust, points the head away from the body, and steps each TailPiece. Tail pieces check the hero
 * only when the hero is inside a defined rectangle. The collision box is then resized to cover the
 * whole body. A head hit costs double damage. A body hit costs normal damage and knocks off the
 * first remaining piece. Shotgun blasts, fireballs, breakable rocks, explosions and twig swishes
 * burst the whole snake into debris.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentSnakeJumper : BaseEnemyMovement, ILockOn
    {
        /// <summary>
        /// Chain order: index 0 is the tail end, 1 to 9 are mid-sections, and the head is appended
        /// last. Pieces are never removed from this list.
        /// </summary>
        protected List<TextureSprite> tailList;
        /// <summary>
        /// TailPiece movements for the ten body sprites in the same order. Damage removes pieces
        /// from the front and death clears the list, so it can be shorter than tailList.
        /// </summary>
        protected List<TailPiece> tailMovementList;
        /// <summary>
        /// Launch point; VentSnakeJumperArced puts every sprite back here before each jump.
        /// </summary>
        protected Vector2 origPos;
        protected ChainMovement chainMove;
        /// <summary>
        /// Frames until the openMouth animation (index 1) is restored.
        /// </summary>
        protected int animCooldown;
        protected int origAnimCooldown;
        /// <summary>
        /// Frames until the dash sound and dust; they fire once, on the frame it reaches 0.
        /// </summary>
        protected int effectTimer;
        /// <summary>
        /// jumpTimer and frequencyTimer are not read here; VentSnakeJumperArced uses them for
        /// launch timing.
        /// </summary>
        protected int jumpTimer;
        protected int frequencyTimer;
        /// <summary>
        /// Gates the whole movement part of Update.
        /// </summary>
        protected bool moving;
        

        /// <summary>
        /// args is unused here. The constructor throws if the sprite has no defined rectangles,
        /// because Update and subclasses read them for hero contact and steam.
        /// </summary>
        public VentSnakeJumper(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            effectTimer = 10;
            self.AddTextures(level, "Enemies\\VentSnakeJumper\\", new[] { "openMouth_strip4" });
            self.origin = new Vector2(16, 30);
            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "closeMouth");
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "openMouth");
            self.Animator.setAnimation(1);
            self.UpdateOffscreen = true;
            // The head gets the highest zOrder and body pieces get 0, 100, …, 900, with layer
            // sorting turned on.
            self.zOrder = int.MaxValue;
            self.Layer.sortList = true;
            self.SetCollisionDefinition(-16, -16, 32, 32);
            enemyDamage = 0;
            self.Shader = new FullColorShader(_spriteHandler);
            self.Shader.LoadEffect();
            // Shared health pool for the head and all body pieces.
            health = 9;
            tailList = new List<TextureSprite>();
            tailMovementList = new List<TailPiece>();
            if(self.definedRectangles == null)
            {
                throw new ArgumentException("Create defined rect to be able to check for hero hurt");
            }
            var mySprites = self.Layer;
            // i == 0 builds the tail end, and every other index builds a mid-section, all spawned
            // at the head's position.
            for (int i = 0; i < 10; i++)
            {
                if (i == 0)
                {
                    var tail = TextureSprite.CreateSprite(level, "Enemies\\VentSnakeJumper\\tail_34x34_strip8", 34, 34, self.X, self.Y, mySprites, true);
                    tail.origin = new Vector2(28, 17);
                    tail.zOrder = 100 * i;
                    tailList.Add(tail);
                }
                else
                {
                    var mid = TextureSprite.CreateSprite(level, "Enemies\\VentSnakeJumper\\midSection_23x34_strip8", 23, 34, self.X, self.Y, mySprites, true);
                    mid.origin = new Vector2(17, 17);
                    mid.zOrder = 100 * i;
                    tailList.Add(mid);
                }
            }
            for (int i = 0; i < tailList.Count; i++)
            {
                var spr = tailList[i];
                // The third argument runs from 50 for the tail end down to 5 for the piece next to
                // the head.
                var tailMove = new TailPiece(level, spr, (tailList.Count - i) * 5);
                spr.AddAnimator(tailMove);
                tailMovementList.Add(tailMove);
            }
            // Appended after the TailPiece loop so the head gets no TailPiece but ends the chain.
            tailList.Add(self);
            // Inactive so the chain moves only when Update calls Tick, which happens only while
            // moving.
            chainMove = new ChainMovement(tailList)
            {
                MaxDistance = 14,
                active = false,
                IntegerPrecision = false
            };
            

            origPos = GamedevUtility.Utility.AsVector2(self.Position);
            level.effects.RequestPool("fireExplosions");
        }

        /// <summary>
        /// Lock-on aims at the head's position.
        /// </summary>
        public Vector2 GetLockOnPoint()
        {
            return new Vector2(self.X, self.Y);
        }

        public override void Update(Sprite parent)
        {
            if (active && moving)
            {
                chainMove.Tick();
                // The dust is spawned only if the camera has the head close within view, and it is
                // rotated 90° less than the head's angle.
                if (effectTimer > 0)
                {
                    effectTimer--;
                    if (effectTimer <= 0)
                    {
                        if (level.cam.IsCloseWithinView(self.X, self.Y))
                        {
                            AudioManager.PlaySound("EnemyVentSnakeJumperDash", "sndDashAttack");
                            var spr = level.effects.CreateLandingDust(self.X, self.Y, level.spriteLayer);
                            if (spr != null)
                            {
                                spr.angle = self.angle - Utility.ToRadians(90);
                            }
                        }
                    }
                }
                if (animCooldown > 0)
                {
                    animCooldown--;
                    if (animCooldown <= 0)
                    {
                        self.Animator.setAnimation(1);
                    }
                }
                // tailList always holds 11 entries, so this is index 7, the third sprite behind
                // the head; adding 180° points the head away from it.
                var nextSprite = tailList[tailList.Count - 4];
                self.angle = GamedevUtility.Geometry.PointDirection(self.X, self.Y, nextSprite.X, nextSprite.Y) + Utility.ToRadians(180);

                var hero = level.heroMove;
                var findHole = false;
                // True when the hero touches any defined rectangle. Tail pieces test hero
                // collision only in that case.
                foreach (var rect in self.definedRectangles)
                {
                    if(hero.self.collisionRect.Intersects(rect))
                    {
                        findHole = hero.self.collisionRect.Intersects(rect);
                        break;
                    }
                }

                // Builds a box around the head's point and each remaining piece padded by 16. For
                // example, head (100,50) and one piece at (60,40) give min (44,24), max (100,56),
                // then the head-relative rect (-56,-26,56,32). The head itself gets no padding.
                var minX = self.X;
                var minY = self.Y;
                var maxX = self.X;
                var maxY = self.Y;
                foreach (var tail in tailMovementList)
                {
                    tail.Step();
                    var tailSelf = tail.self;
                    minX = Math.Min(minX, tailSelf.X - 16);
                    minY = Math.Min(minY, tailSelf.Y - 16);
                    maxX = Math.Max(maxX, tailSelf.X + 16);
                    maxY = Math.Max(maxY, tailSelf.Y + 16);
                    if (findHole)
                    {
                        tail.CheckHeroCollision(hero);
                    }
                }
                
                
                var defRect = new Rectangle(minX, minY, maxX - minX, maxY - minY);
                defRect.X -= self.X;
                defRect.Y -= self.Y;
                self.SetCollisionDefinition(defRect);
            }
            // The flash effect runs even when the snake is not moving.
            UpdateFlashEffect();
            base.Update(parent);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Defaults to Nothing, so a bullet that touches neither the head nor a piece passes
            // through.
            bulletCollision = BulletCollisionType.Nothing;
            // Bullets of type AlphonseLighter skip all of this and go straight to base.
            if (bullet != null && bullet.self != null && 
                bullet.GetBulletType != BulletType.AlphonseLighter)
            {
                // Head hit: double damage. A shotgun blast or fireball bursts the snake whatever
                // the health; other bullets kill it at 0 or below, or else flash and shake it.
                if (bullet.self.collisionRect.Intersects(self.RealDestRect))
                {
                    AudioManager.PlaySound("VentSnakeJumperHitHead", "click");
                    bulletCollision = BulletCollisionType.Destroy;
                    CreateHitSteamEffect(self.X, self.Y, 0, 180, 3, 8);
                    health -= damage * 2;
                    switch (bullet.GetBulletType)
                    {
                        case BulletType.AlphonseShotgunBlast:
                        case BulletType.WilkFireball:
                            Burst();
                            break;
                        default:
                            if (health <= 0)
                            {
                                AudioManager.PlaySound("VentSnakeJumperDeath", "crush");
                                AudioManager.PlaySound("VentSnakeJumperDeath", "sndEnemyDeath2");
                                foreach(var tailPiece in tailMovementList)
                                {
                                    var tailSelf = tailPiece.self;
                                    var debrisSpeed = 6f + Utility.Randomize(2f);
                                    var debrisAngle = Geometry.Rad(225f + Utility.Randomize(90f));
                                    CreateParticle(tailSelf.Texture, tailSelf.Pos, debrisSpeed, debrisAngle);
                                    level.effects.CreateSmallExplosion(tailSelf.Pos, tailSelf.Layer);
                                    tailPiece.self.destroy();
                                }
                                tailMovementList.Clear();
                                
                                var debrisSpeed2 = 6f + Utility.Randomize(2f);
                                var debrisAngle2 = Geometry.Rad(225f + Utility.Randomize(90f));
                                CreateParticle(self.Texture, self.Pos, debrisSpeed2, debrisAngle2);
                                level.effects.CreateSmallExplosion(self.Pos, self.Layer);
                                self.destroy();
                            }
                            else
                            {
                                flashDelay = 7;
                                SetShakeAmount(4, 4);
                            }
                            break;
                    }
                }

                // Only the first piece the bullet touches is handled, because of the break after
                // the switch.
                for (int i = 0; i < tailMovementList.Count; i++)
                {
                    var tailPiece = tailMovementList[i];
                    var tailSelf = tailPiece.self;
                    if (bullet.self.collisionRect.Intersects(tailSelf.collisionRect))
                    {
                        tailPiece.SetShake(4, 4);
                        AudioManager.PlaySound("VentSnakeJumperTailDamage", "click");
                        bulletCollision = BulletCollisionType.Destroy;
                        CreateHitSteamEffect(tailSelf.X, tailSelf.Y, 0, 180, 3, 8);
                        {
                            // Shakes nearby pieces too; the end bound is exclusive. For i = 5 this
                            // covers pieces 2 through 7.
                            var startIndex = Utility.Clamp(i - 3, 0, tailMovementList.Count);
                            var endIndex = Utility.Clamp(i + 3, 0, tailMovementList.Count);
                            for (int j = startIndex; j < endIndex; j++)
                            {
                                var otherPiece = tailMovementList[j];
                                otherPiece.SetShake(2, 2);
                            }
                        }
                        // Body hits cost plain damage, half the head's rate.
                        health -= damage;
                        switch (bullet.GetBulletType)
                        {
                            case BulletType.AlphonseShotgunBlast:
                            case BulletType.WilkFireball:
                                Burst();
                                break;
                            default:
                                if (health <= 0)
                                {
                                    AudioManager.PlaySound("VentSnakeJumperTailDeath", "crush");
                                    AudioManager.PlaySound("VentSnakeJumperTailDeath", "sndEnemyDeath2");
                                    foreach (var piece in tailMovementList)
                                    {
                                        var pieceSelf = piece.self;
                                        var debrisSpeed = 6f + Utility.Randomize(2f);
                                        var debrisAngle = Geometry.Rad(225f + Utility.Randomize(90f));
                                        CreateParticle(pieceSelf.Texture, pieceSelf.Pos, debrisSpeed, debrisAngle);
                                        level.effects.CreateSmallExplosion(pieceSelf.Pos, pieceSelf.Layer);
                                        piece.self.destroy();
                                    }
                                    tailMovementList.Clear();
                                    
                                    var debrisSpeed2 = 6f + Utility.Randomize(2f);
                                    var debrisAngle2 = Geometry.Rad(225f + Utility.Randomize(90f));
                                    CreateParticle(self.Texture, self.Pos, debrisSpeed2, debrisAngle2);
                                    level.effects.CreateSmallExplosion(self.Pos, tailSelf.Layer);
                                    self.destroy();
                                }
                                else
                                {
                                    // On a non-lethal hit, debris uses the struck piece's texture,
                                    // but the piece removed is index 0. That is the current end of
                                    // the tail and not necessarily the piece that was hit.
                                    AudioManager.PlaySound("VentSnakeJumperTailDamage", "crush2");
                                    var debrisSpeed2 = 4f + Utility.Randomize(2f);
                                    var debrisAngle2 = Geometry.Rad(225f + Utility.Randomize(90f));
                                    CreateParticle(tailSelf.Texture, tailSelf.Pos, debrisSpeed2, debrisAngle2);
                                    tailMovementList[0].self.destroy();
                                    tailMovementList.RemoveAt(0);
                                    level.effects.CreateSmallExplosion(tailSelf.Pos, tailSelf.Layer);
                                }
                                break;
                        }
                        break;
                    }
                }
            }
            // Base is called for every bullet, whatever the outcome above.
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        /// <summary>
        /// Kills at once: health goes to 0 and every remaining piece, then the head, becomes fast
        /// debris aimed by the hero's PointDirection. An explosion spawns on every second sprite
        /// counted. With 10 pieces they land on pieces 2, 4, …, 10 and the head (11th) gets none;
        /// with 9 left the head is 10th and explodes.
        /// </summary>
        private void Burst()
        {
            health = 0;
            AudioManager.PlaySound("VentSnakeJumperBurst", "crush");
            AudioManager.PlaySound("VentSnakeJumperBurst", "sndEnemyDeath2");
            var count = 0;
            foreach (var tailPiece in tailMovementList)
            {
                var tailSelf = tailPiece.self;
                var debrisSpeed = 8f + Utility.Randomize(4f);
                var debrisAngle = level.hero.PointDirection(tailSelf);
                CreateParticle(tailSelf.Texture, tailSelf.Pos, debrisSpeed, debrisAngle);
                count++;
                if(count % 2 == 0)
                {
                    level.effects.CreateSmallExplosion(tailSelf.Pos, tailSelf.Layer);
                }
                tailPiece.self.destroy();
            }
            tailMovementList.Clear();
            
            var debrisSpeed2 = 8f + Utility.Randomize(4f);
            var debrisAngle2 = level.hero.PointDirection(self);
            CreateParticle(self.Texture, self.Pos, debrisSpeed2, debrisAngle2);
            count++;
            if (count % 2 == 0)
            {
                level.effects.CreateSmallExplosion(self.Pos, self.Layer);
            }
            self.destroy();
        }

        /// <summary>
        /// Each case bursts only when health is above 0 and otherMovement is non-null. A breakable
        /// rock must also touch a body piece, while an explosion or twig swish bursts at any range.
        /// Other actions go to base.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "breakablerock" && otherMovement != null &&
                health > 0)
            {
                for (int i = 0; i < tailMovementList.Count; i++)
                {
                    var tail = tailMovementList[i];
                    var tailSelf = tail.self;
                    if (otherMovement.self.collisionRect.Intersects(tailSelf.collisionRect))
                    {
                        Burst();
                        return true;
                    }
                }
            }
            if (action == "explode" && otherMovement != null &&
                health > 0)
            {
                Burst();
                return true;
            }
            if (action == "twigSwish" && otherMovement != null &&
                health > 0)
            {
                Burst();
                return true;
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// The frame is picked by the texture name compared against lowercase paths, so only a
        /// lowercase name matches. A tail end uses frame 1, a mid-section frame 2, and anything
        /// else (such as the head) frame 0, which gives source x 0, 42 or 84.
        /// </summary>
        private void CreateParticle(string texture, Vector2 pos, float speed, float angle)
        {
            var frameSelection = 0;
            switch (texture)
            {
                case "enemies\\ventsnakejumper\\tail_34x34_strip8":
                    frameSelection = 1;
                    break;
                case "enemies\\ventsnakejumper\\midsection_23x34_strip8":
                    frameSelection = 2;
                    break;
            }
            // The debris starts one velocity step from pos, then fades, falls with gravity 0.3 and
            // no friction, and is deleted off screen.
            var debris_velocity = Geometry.ToVector(speed, angle);
            var newPos = pos + debris_velocity;
            var debrisSprite = "Enemies\\VentSnakeJumper\\debris_42x49_strip3";
            var debris = TextureSprite.CreateSprite(level, debrisSprite, 42, 49, newPos, self.Layer);
            debris.SetSourceRect(42 * frameSelection, 0, 42, 49);
            debris.SetPosition(newPos);
            debris.setOriginMiddle();
            debris.angle = Geometry.Rad(Utility.Randomize(360));
            var fade = new FadeOutAndDestroy(level, debris, 0.05f, 30, false);
            debris.AddAnimator(fade);
            var physics = new ParticleMovement(level.sprites, debris);
            physics.gravity = 0.3f;
            physics.hspeed = debris_velocity.X;
            physics.vspeed = debris_velocity.Y;
            physics.frictionX = 0f;
            physics.frictionY = 0f;
            physics.rotateSpeed = 2f + Utility.Randomize(1f);
            // About half of the debris spins the other way.
            if (Utility.Randomize(100) < 50)
            {
                physics.rotateSpeed = -physics.rotateSpeed;
            }
            debris.AddAnimator(physics);
            debris.AddAnimator(new DeleteOffScreen(level, debris));
        }
    }
}
