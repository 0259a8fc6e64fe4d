/*
 * Controls an enemy that patrols around its spawn X, creates and picks up a rock when the hero is
 * within 200 units, and throws it at the hero's predicted position. Update runs once per frame. It
 * first pushes the gunner out of any overlap. On death it releases a held rock, plays animation 4,
 * and then explodes. Otherwise it alternates between holding and throwing (currentItem set) and
 * walking (currentItem null). Counters measured in updates gate pickups, throws and idle pauses.
 * tryWalk and SetPosThrowObject are helpers that only Update calls.
 */
using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ThrowerEnemyMovement : EnemyCanPickUp
    {
        /// <summary>
        /// flashingDelay counts the updates of hit flashing, during which further bullet damage is
        /// ignored. originalX is the spawn X that random patrol targets are drawn around.
        /// </summary>
        int flashingDelay, originalX, currentSpeed;
        Gravity gravity;
        TextureSpriteAnimator animations;
        System.Random random;
        NormalExplosionCreator explosions;
        /// <summary>
        /// Update counters: walkCooldown pauses walking after a stop, throwCooldown delays the
        /// throw after a pickup, and pickupCooldown delays the next pickup after a throw.
        /// rocksThrown keeps each created rock's list key unique.
        /// </summary>
        int walkCooldown, targetPosX, throwCooldown, pickupCooldown, rocksThrown;
        /// <summary>
        /// When false, the enemy creates no new rock but still walks and can still throw a rock it
        /// already holds.
        /// </summary>
        public bool canThrow = true;

        public ThrowerEnemyMovement(SpriteHandler spriteHandler, Gravity g, TextureSpriteAnimator anims, 
            Sprite target, CameraMovement cam, Sprite thisEnemy,
            SortedList<String, Sprite> enemList, SortedList<String, Sprite> pickUpList, SpriteList spriteLayer, NormalExplosionCreator explosions)
            : base(spriteHandler)
        {
            this.explosions = explosions;
            active = true;
            gravity = g;
            animations = anims;
            originalX = thisEnemy.X;
            health = 3;
            flashingDelay = 0;
            enemyDamage = 21;
            heroCollisionSoundEffect = "strike2";
            random = new System.Random();
            // The patrol target is originalX plus Next(100) minus Next(200), so it falls between
            // originalX-199 and originalX+99 and leans left. For example, draws of 40 and 150 give
            // originalX-110.
            targetPosX = originalX + random.Next(100) - random.Next(200);
            AlwaysPush = true;
            dropChance = 35;
            itemName = "RED_ISH";
        }

        /// <summary>
        /// Damage counts only when the enemy is not flashing and is still alive, so a hit during
        /// the 18-update flashing window leaves health unchanged. The base handler runs on every
        /// hit. Health can go below zero (1 - 2 = -1), and Update treats that as death.
        /// </summary>
        public override void bulletDamage(Sprite bullet, Sprite parent, int damage, bool isProjectille)
        {
            if (flashingDelay <= 0 && health > 0)
            {
                health -= damage;
                flashingDelay = 18;
            }
            base.bulletDamage(bullet, parent, damage, isProjectille);
        }

        public override void Update(Sprite parent)
        {
            TextureSprite thisEnemy = parent as TextureSprite;
            if (thisEnemy != null)
            {
                if (active)
                {
                    // Nothing happens until DelaySeconds have passed since StartSeconds.
                    double currentAnimProgress = _spriteHandler.CurrentElapsedTime - StartSeconds;

                    if (currentAnimProgress >= DelaySeconds)
                    {
                        if (MainGameFrame.sprGunner != null)
                        {
                            // While the enemy overlaps the gunner, the gunner is teleported out of
                            // danger on every update.
                            if (parent.collisionRect.Intersects(MainGameFrame.sprGunner.collisionRect))
                            {
                                MainGameFrame.currentGunnerMovement.TeleportOutOfDanger();
                            }
                        }
                        if (health <= 0)
                        {
                            // Checking CurrentAnimation against 4 makes this block run only on the
                            // first dying update. It starts animation 4 without looping, turns off
                            // collision and gravity, and throws any held rock along angle pi/2 so
                            // the enemy no longer holds it.
                            if (animations.CurrentAnimation != 4)
                            {
                                IgnoreCollision = true;
                                animations.setAnimation(4, false);
                                gravity.Active = false;
                                flashingDelay = 0;
                                if (currentItem != null)
                                {
                                    currentItem.AimAngle = (float)Math.PI / 2;
                                    currentItem.performEnemyThrow();
                                    currentItem = null;
                                    hasObject = false;
                                }
                            }
                            // When animation 4 ends, the enemy drops its item, plays a sound,
                            // spawns an explosion at its center and destroys itself. The return
                            // stops any further work on the destroyed sprite.
                            if (animations.AnimationFinished)
                            {
                                DropItem(parent);

                                AudioManager.playSound("strike");
                                explosions.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 0);
                                parent.destroy();
                                return;
                            }
                        }
                        else
                        {

                            // While flashingDelay counts down from 18, the renderer effect is
                            // switched on; at 0 it is switched off.
                            if (flashingDelay > 0)
                            {
                                flashingDelay--;
                                parent.SpriteRenderer.SetUseEffect(true);
                            }
                            else
                            {
                                parent.SpriteRenderer.SetUseEffect(false);
                            }

                            TextureSprite hero = MainGameFrame.heroSprite;

                            // Straight-line distance to the hero, truncated to whole units.
                            // Offsets of 120 and 160 give 200, which is not below 200, so the hero
                            // counts as too far for a pickup.
                            float distance = (int)Math.Sqrt((Math.Pow(parent.X - hero.X, 2) +
                                    Math.Pow(parent.Y - hero.Y, 2)));

                            if (distance < 200 && currentItem == null && canThrow)
                            {
                                // pickupCooldown only counts down while the hero is in range and
                                // nothing is held. A throw resets it to 90, so about 90 in-range
                                // updates pass before the next rock.
                                pickupCooldown--;
                                if (pickupCooldown <= 0)
                                {
                                    // A new rock is built, animated, added to the sprite layer and
                                    // added to pickUpObjectList under "rock" + spriteID + "_" +
                                    // rocksThrown. Incrementing rocksThrown keeps the next key
                                    // distinct, since SortedList.Add throws on a duplicate key.
                                    TextureSprite rock = new TextureSprite("Rock", 23, 21);
                                    rock.SpriteRenderer.loadTexture();
                                    TextureSpriteAnimator anim = MovementCreator.rockAnimations(_spriteHandler, rock);
                                    MovementCreator.createRockMovement(rock, anim, false, false, MainGameFrame.shadowRender);
                                    MainGameFrame.spriteLayer.AddSprite(rock);
                                    MainGameFrame.pickUpObjectList.Add("rock" + thisEnemy.spriteID + "_" + rocksThrown, rock);
                                    rock.addListSubscription(MainGameFrame.pickUpObjectList);
                                    rocksThrown++;
                                    // The rock's PickUpItem animator becomes currentItem. It is
                                    // marked as picked up by an enemy, with its thrown and overlap
                                    // flags cleared.
                                    foreach (SpriteAnimator sAnim in rock.SpriteAnimators)
                                    {
                                        PickUpItem pickUp = sAnim as PickUpItem;

                                        if (pickUp != null)
                                        {
                                            pickUp.active = true;
                                            currentItem = pickUp;
                                            currentItem.playerThrown = false;
                                            currentItem.enemyThrown = false;
                                            currentItem.overlappedPlayer = false;
                                            currentItem.overlappedEnemy = false;
                                            currentItem.isPickedUp = true;
                                            currentItem.enemyPickedUp = true;
                                            hasObject = true;
                                        }
                                    }
                                    // The enemy holds the rock for 45 updates before the first
                                    // throw attempt.
                                    throwCooldown = 45;
                                }
                            }

                            if (currentItem != null)
                            {
                                // Called on every update while holding, renewing the held rock's
                                // ignore-collision value of 20.
                                currentItem.SetIgnoreCollision(20);
                                if (thisEnemy.X < hero.X)
                                {
                                    thisEnemy.flipped = SpriteEffects.None;
                                }
                                else
                                {
                                    thisEnemy.flipped = SpriteEffects.FlipHorizontally;
                                }

                                // The aim point leads the hero: 30 times the difference between
                                // the hero's two earlier positions is added to the hero's center.
                                // For example, EarlierX 105 and EarliestX 100 shift the target 150
                                // to the right.
                                float diffX = hero.collisionRect.X + hero.collisionRect.Width / 2 + (hero.EarlierX - hero.EarliestX) * 30 -
                                    (currentItem.thisItem.collisionRect.X + currentItem.thisItem.collisionRect.Width / 2);
                                float diffY = hero.collisionRect.Y + (hero.EarlierY - hero.EarliestY) * 30 -
                                    (currentItem.thisItem.collisionRect.Y + currentItem.thisItem.collisionRect.Height / 2);

                                // Runs every update while holding. It keeps animation 2 playing
                                // and moves the rock to a frame-dependent spot by the enemy.
                                SetPosThrowObject(thisEnemy);

                                if (throwCooldown > 0)
                                {
                                    throwCooldown--;
                                }
                                else
                                {
                                    // Y grows downward in screen coordinates, so Sin(angle) <= 0
                                    // means the target is level with or above the rock. The aim is
                                    // then recomputed higher: the hero's height and
                                    // 30*(distance/240) are subtracted (15 more at distance 120),
                                    // and the rock is measured from a third of its height. The
                                    // rock is thrown only if the new angle still passes the same
                                    // test; otherwise the check repeats next update because
                                    // throwCooldown stays at 0.
                                    currentItem.AimAngle = (float)Math.Atan2(diffY, diffX);
                                    if (Math.Sin(currentItem.AimAngle) <= 0)
                                    {
                                        diffX = hero.collisionRect.X + hero.collisionRect.Width / 2 + (hero.EarlierX - hero.EarliestX) * 30 -
                                                            (currentItem.thisItem.collisionRect.X + currentItem.thisItem.collisionRect.Width / 2);
                                        diffY = hero.collisionRect.Y - hero.collisionRect.Height + (hero.EarlierY - hero.EarliestY) * 30 - 30 * (distance / 240) -
                                            (currentItem.thisItem.collisionRect.Y + currentItem.thisItem.collisionRect.Height / 3);
                                        currentItem.AimAngle = (float)Math.Atan2(diffY, diffX);
                                        if (Math.Sin(currentItem.AimAngle) <= 0)
                                        {
                                            // The rock is thrown at velocity 8. HeroDamage is set
                                            // through the saved reference just after the throw.
                                            // The enemy then lets go, restarts pickupCooldown at
                                            // 90 and plays animation 3 looped.
                                            currentItem.Velocity = 8;
                                            currentItem.performEnemyThrow();
                                            currentItem.HeroDamage = 20;
                                            currentItem = null;
                                            pickupCooldown = 90;
                                            hasObject = false;
                                            animations.setAnimation(3, true);
                                        }
                                    }
                                }
                            }

                            else if (walkCooldown <= 0)
                            {
                                // Within 300 units the walk target becomes the hero's X; farther
                                // away the random patrol target is kept.
                                if (distance < 300) targetPosX = MainGameFrame.heroSprite.X;
                                int dir;
                                if (parent.X < targetPosX) dir = 1;
                                else dir = -1;

                                // tryWalk moves one unit when it can. Reaching or passing the
                                // target also ends the walk: the enemy then idles on animation 0
                                // for 60 updates and picks a new random target.
                                bool doWalk = tryWalk(dir, parent, true);
                                if (dir > 0)
                                {
                                    if (parent.X >= targetPosX) doWalk = false;
                                }
                                else
                                {
                                    if (parent.X <= targetPosX) doWalk = false;
                                }

                                if (doWalk)
                                {
                                    animations.setAnimation(1, false);
                                }
                                else
                                {
                                    animations.setAnimation(0, false);
                                    walkCooldown = 60;
                                    targetPosX = originalX + random.Next(100) - random.Next(200);
                                }
                            }

                            else
                            {
                                walkCooldown--;
                            }

                            // Animation 3, started by a throw, goes back to animation 0 once it
                            // finishes.
                            if (animations.CurrentAnimation == 3 && animations.AnimationFinished)
                            {
                                animations.setAnimation(0, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves parent one unit in the sign of steps when collision[2] (for left) or collision[0]
        /// (for right) is clear and CollisionHandler reports the tile on that side as not empty. It
        /// returns whether a move happened, and a steps value of 0 never moves. doDirection also
        /// turns the sprite to face the move.
        /// </summary>
        private bool tryWalk(int steps, Sprite parent, bool doDirection)
        {
            CollisionHandler.CheckLeft(parent, gravity);
            CollisionHandler.CheckRight(parent, gravity);

            if (steps < 0 && !gravity.collision[2] && CollisionHandler.isLeftTileNotEmpty(parent, gravity))
            {
                if (doDirection) parent.flipped = SpriteEffects.FlipHorizontally;
                parent.X -= 1;
                return true;
            }
            else if (steps > 0 && !gravity.collision[0] && CollisionHandler.isRightTileNotEmpty(parent, gravity))
            {
                if (doDirection) parent.flipped = SpriteEffects.None;
                parent.X += 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Places the held item relative to the enemy for frames 0 to 2 of animation 2, mirrored by
        /// facing. On frame 1 facing right, the item goes to X-30, Y-26; facing left, it goes to
        /// X+30, Y-26. On any other frame it sits at the enemy's own X and Y.
        /// </summary>
        private void SetPosThrowObject(TextureSprite p)
        {
            animations.setAnimation(2, false);
            int dir = 1;
            int xNew = p.X;
            int yNew = p.Y;
            if (p.flipped == SpriteEffects.FlipHorizontally) dir = -1;
            switch (animations.CurrentFrame)
            {
                case 0:
                    xNew = xNew + -20 * dir;
                    yNew = yNew - 20;
                    break;
                case 1:
                    xNew = xNew + -30 * dir;
                    yNew = yNew - 26;
                    break;
                case 2:
                    xNew = xNew + -32 * dir;
                    yNew = yNew - 24;
                    break;
            }
            currentItem.thisItem.X = xNew;
            currentItem.thisItem.Y = yNew;
            currentItem.thisItem.SendToFront = true;
        }
    }
}
