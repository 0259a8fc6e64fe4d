/*
 * Enemy behaviour for a Torque that patrols inside its defined rectangle and throws beehives at
 * the hero above it. Update runs a status machine. Idle waits and then moves on to Moving. Moving
 * walks toward a target x or spots the hero. SpotTarget creates a hive, Aiming holds it at the
 * hand and throws it, and Thrown waits before walking again. While armoured, bullets are reflected
 * until armor is knocked off by a spin attack, fruit, a hero roll or dark gnats; after that,
 * bullets deal damage. Bees from burst hives are tracked, and no new throw starts until all are
 * gone and a 60-frame cooldown has run out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using GamedevUtility;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy.GameMovements.Movements
{
    public class TorqueBeeFarmer : BaseEnemyMovement
    {
        private enum Status
        { 
            Idle,
            Hurt,
            Moving,
            SpotTarget,
            Aiming,
            Thrown,
            Dead,
            GnatAttack
        }

        /// <summary>
        /// One frame countdown shared by every status; what it times depends on the current status.
        /// </summary>
        private int actionDelay;

        /// <summary>
        /// Frames of solid-colour flash after a hit. While above zero the animation is paused and
        /// Moving does not walk.
        /// </summary>
        private int flashingDelay = 0;

        private int originalX;

        /// <summary>
        /// X position the walk heads toward; it is compared with the sprite's X each step.
        /// </summary>
        private float targetPosX;

        Gravity gravity;
        /// <summary>
        /// The hive being held: set when SpotTarget ends and cleared when thrown. The damage
        /// handlers destroy it only while it is still held.
        /// </summary>
        TextureSprite sprBeehive;
        ThrowableBeehive beehiveMove;

        /// <summary>
        /// Blocks spotting the hero again. It is set when a hive is thrown or destroyed in hand,
        /// and cleared only when the last tracked bee is removed.
        /// </summary>
        bool hasThrown = false;
        /// <summary>
        /// Stays null until SpawnDarkGnats runs.
        /// </summary>
        List<DarkGnatGnawer> attackingGnatsList;

        Status status;

        public bool canThrow = true;

        public bool usingArmor = true;

        List<EnemyBeeFollower> beeList;

        /// <summary>
        /// Frames left before a new throw is allowed after the last bee is gone.
        /// </summary>
        int beeThrowCooldown;

        /// <summary>
        /// The armoured defaults 5 to 8 are the four armor animations, defined sixth to ninth in
        /// the constructor. LoseArmor switches to 0 to 3, the first four, unarmoured ones.
        /// </summary>
        int animIdle = 5;
        int animMove = 6;
        int animAim = 7;
        int animThrow = 8;

        public TorqueBeeFarmer(Level level, TextureSprite self) : base(level, self)
        {
            status = Status.Idle;
            // The first Idle lasts 180 frames before the enemy starts walking.
            actionDelay = 180;

            // The collision box runs from 25 left to 25 right of the sprite's position and from 50
            // above it to 7 above it.
            self.SetCollisionDefinition(new Rectangle(-25, -50, 50, 43));
            gravity = MovementCreator.CreateGravityMovement(self, level);
            self.AddAnimator(gravity);
            // The solid white shader is the hit flash, switched on while flashingDelay is above
            // zero; it is recoloured red on death.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();

            self.CreateAnimations(level, 9, true, null);
            self.DefineAnimation(6, "idle", -1, 0, 0.15f, -1);
            self.DefineAnimation(6, "move", -1, 0, 0.15f, -1);
            self.DefineAnimation(3, "aim", 0, 1, 0.3f, -1);
            self.DefineAnimation(6, "throw", 0, 0, 0.15f, 0);
            self.DefineAnimation(2, "hurt", 2, 0, 0.15f, -1);

            self.DefineAnimation(6, "armorIdle", -1, 0, 0.15f, -1);
            self.DefineAnimation(6, "armorMove", -1, 0, 0.15f, -1);
            self.DefineAnimation(3, "armorAim", 1, 1, 0.3f, -1);
            self.DefineAnimation(3, "armorThrow", 1, 1, 0.15f, 5);




            self.Animator.setAnimation(animIdle);

            // Starts out reflecting bullets, because the armor is on.
            bulletCollision = BulletCollisionType.Reflect;

            health = 5;
            enemyDamage = 20;
            heroCollisionSoundEffect = "strike2";
            AlwaysPush = true;

            originalX = self.X;
            // A roll of 150 gives originalX - 50, so the first target lies within about 100 pixels
            // either side of the spawn.
            targetPosX = originalX + (100 - Utility.Randomize(200));

            dropChance = 35;
            itemName = "RED_ISH";
            KnockOutHero = true;
            AudioManager.PreloadSounds(new string[] { "torqueThrow2", "torqueThrow1", "torqueSeen" });

            beeList = new List<EnemyBeeFollower>();
        }


        /// <summary>
        /// Called by ThrowableBeehive.Destroy for each bee it releases.
        /// </summary>
        public void AddToBeeList(EnemyBeeFollower beeMove)
        {
            beeList.Add(beeMove);
        }

        /// <summary>
        /// Only swaps the animation set. Callers also switch bullet collision to Destroy so that
        /// bullets start dealing damage.
        /// </summary>
        public void LoseArmor()
        {
            usingArmor = false;
            animIdle = 0;
            animMove = 1;
            animAim = 2;
            animThrow = 3;
        }

        /// <summary>
        /// Once the armor is gone, bulletCollision is no longer Reflect and bullets subtract
        /// health, with the enemy dying at zero. While reflecting, only a hero spin attack on the
        /// armoured enemy does anything, and it knocks the armor off. All handled bullets then
        /// reach the base handler.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            bool isLighterBullet = bullet != null && bullet.GetBulletType == BulletType.AlphonseLighter;
            // Returning here also skips the base handler, so this bullet type has no effect at
            // all.
            if (isLighterBullet)
                return;

            if (bulletCollision != BulletCollisionType.Reflect)
            {
                if (health > 0)
                {
                    // With 5 health, a hit of 2 leaves 3 and triggers a 7-frame flash.
                    health -= damage;
                    flashingDelay = 7;

                    if (health <= 0)
                    {
                        status = Status.Dead;
                        // The death sequence in Update drops the item and explodes after these 60
                        // frames.
                        actionDelay = 60;
                        self.Animator.setAnimation("hurt");
                        AudioManager.PlaySound("TorqueBeeFarmerDeath", "sndEnemyDeath");

                        SetShakeAmount(6f, 0);
                        CreateWhiteCircleEffect(self.X, self.CenterY);
                        CreateHitSteamEffect(self.X, self.CenterY, bullet.Angle, 180, 5, 0);

                        var shader = self.SpriteRenderer.shader as FullColorShader;
                        shader.SetColor(Color.Red);

                        enemyDamage = 0;
                        // With no contact damage and no bullet collision, later hits and touches
                        // no longer affect it.
                        bulletCollision = BulletCollisionType.Nothing;

                        if (beehiveMove != null)
                        {
                            // A hive still in hand is removed without releasing bees.
                            beehiveMove.Destroy(false);
                            beehiveMove = null;
                            hasThrown = true;
                        }
                    }
                    else
                    {
                        AudioManager.PlaySound("TorqueBeeFarmerHit", "sndHit");
                        SetShakeAmount(3f, 0);
                        CreateHitSteamEffect(self.X, self.CenterY, bullet.Angle, 180, 2, 0);
                    }
                }
            }

            else if (usingArmor && bullet.bulletType == BulletType.HeroSpinAttack)
            {
                LoseArmor();
                // Destroy is not Reflect, so later bullets take the damage branch above.
                bulletCollision = BulletCollisionType.Destroy;
                flashingDelay = 7;
                SetShakeAmount(6f, 0);
                CreateHitSteamEffect(self.X, self.CenterY, bullet.Angle, 180, 2, 0);

                self.Animator.setAnimation("hurt");
                status = Status.Hurt;
                actionDelay = 60;

                // The knocked-off armor becomes a fading particle flung up and away.
                var armorSprite = TextureSprite.CreateSprite(level, @"Enemies\Torque\armor_41x40", 41, 40, self.X, self.CenterY, self.Layer, true);
                armorSprite.setOriginMiddle();

                var armorMovement = new ParticleMovement(level, armorSprite);
                armorMovement.gravity = 0.12f;

                armorMovement.frictionX = 0.12f;
                armorMovement.vspeed = -(2 + Utility.Randomize(2));

                // The armor flies away from the bullet: a bullet on the left gives dir -1, and
                // hspeed becomes 3 plus a random extra, pushed to the right.
                int dir = bullet.self.X < self.X ? -1 : 1;
                armorMovement.hspeed = (3 + Utility.Randomize(3)) * dir;

                armorSprite.AddAnimator(armorMovement);
                armorSprite.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.02f, armorSprite));
                armorSprite.IsFlipped = self.IsFlipped;

                if (beehiveMove != null)
                {
                    // Knocking off the armor bursts a held hive with bees, unlike death, which
                    // removes it quietly.
                    beehiveMove.Destroy(true);
                    beehiveMove = null;
                    hasThrown = true;                  
                }

            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }


        /// <summary>
        /// Handles non-bullet damage. An explosion or a falling beehive kills outright, armor or
        /// not. Fruit and a hero roll only knock off armor. Returns true when the action was
        /// handled: the two killing actions, fruit on an armoured enemy, and any hero roll. It
        /// returns false for anything else and once health is gone.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement = null)
        {
            if(health > 0)
            {
                if(action == "explode" || action == "beehiveFalling")
                {
                    // Health goes straight to zero, so the death branch below always runs for
                    // these actions.
                    health = 0;
                    flashingDelay = 7;

                    if (health <= 0)
                    {
                        status = Status.Dead;
                        actionDelay = 60;
                        self.Animator.setAnimation("hurt");
                        AudioManager.PlaySound("TorqueBeeFarmerDeath", "sndEnemyDeath");

                        SetShakeAmount(6f, 0);
                        CreateWhiteCircleEffect(self.X, self.CenterY);
                        CreateHitSteamEffect(self.X, self.CenterY, Geometry.Rad(Utility.Randomize(360)), 0, 5, 0);

                        var shader = self.SpriteRenderer.shader as FullColorShader;
                        shader.SetColor(Color.Red);

                        enemyDamage = 0;
                        bulletCollision = BulletCollisionType.Nothing;

                        if (beehiveMove != null)
                        {
                            beehiveMove.Destroy(false);
                            beehiveMove = null;
                            hasThrown = true;
                        }
                    }
                    else
                    {
                        AudioManager.PlaySound("TorqueBeeFarmerHit", "sndHit");
                        SetShakeAmount(3f, 0);
                        CreateHitSteamEffect(self.X, self.CenterY, Geometry.Rad(Utility.Randomize(360)), 0, 5, 0);
                    }
                    return true;

                }
                else if(action == "fruit" || action == "glowfruit")
                {
                    if (usingArmor)
                    {
                        LoseArmor();
                        bulletCollision = BulletCollisionType.Destroy;
                        flashingDelay = 7;
                        SetShakeAmount(6f, 0);
                        CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 2, 0);

                        self.Animator.setAnimation("hurt");
                        status = Status.Hurt;
                        actionDelay = 60;

                        var armorSprite = TextureSprite.CreateSprite(level, @"Enemies\Torque\armor_41x40", 41, 40, self.X, self.CenterY, self.Layer, true);
                        armorSprite.setOriginMiddle();

                        var armorMovement = new ParticleMovement(level, armorSprite);
                        armorMovement.gravity = 0.12f;

                        armorMovement.frictionX = 0.12f;
                        armorMovement.vspeed = -(2 + Utility.Randomize(2));

                        // The armor flies away from whatever hit it, using the other animator's
                        // sprite position.
                        int dir = otherMovement.self.X < self.X ? -1 : 1;
                        armorMovement.hspeed = (3 + Utility.Randomize(3)) * dir;

                        armorSprite.AddAnimator(armorMovement);
                        armorSprite.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.02f, armorSprite));
                        armorSprite.IsFlipped = self.IsFlipped;


                        if (beehiveMove != null)
                        {
                            beehiveMove.Destroy(true);
                            beehiveMove = null;
                            hasThrown = true;
                        }

                        return true;
                    }
                }
                else if (action == "heroRoll")
                {
                    if (usingArmor)
                    {
                        LoseArmor();
                        bulletCollision = BulletCollisionType.Destroy;
                        flashingDelay = 7;
                        SetShakeAmount(6f, 0);
                        CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 2, 0);

                        self.Animator.setAnimation("hurt");
                        status = Status.Hurt;
                        actionDelay = 60;

                        var armorSprite = TextureSprite.CreateSprite(level, @"Enemies\Torque\armor_41x40", 41, 40, self.X, self.CenterY, self.Layer, true);
                        armorSprite.setOriginMiddle();

                        var armorMovement = new ParticleMovement(level, armorSprite);
                        armorMovement.gravity = 0.12f;

                        armorMovement.frictionX = 0.12f;
                        armorMovement.vspeed = -(2 + Utility.Randomize(2));

                        // Here the direction comes from the hero: a hero on the right sends the
                        // armor left.
                        int dir = level.heroMove.self.X > self.X ? -1 : 1;
                        armorMovement.hspeed = (3 + Utility.Randomize(3)) * dir;

                        armorSprite.AddAnimator(armorMovement);
                        armorSprite.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.02f, armorSprite));
                        armorSprite.IsFlipped = self.IsFlipped;


                        if (beehiveMove != null)
                        {
                            beehiveMove.Destroy(true);
                            beehiveMove = null;
                            hasThrown = true;
                        }
                    }

                    // A hero roll reports as handled even when no armor is left to remove.
                    return true;
                }
                // Fruit against an unarmoured enemy, and any other action, falls through to here.
                return false;
                
            }
            return false;
        }

        /// <summary>
        /// When the sprite is removed, every gnat spawned by SpawnDarkGnats is told to scatter.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            if(attackingGnatsList != null)
            {
                foreach (var gnat in attackingGnatsList)
                {
                    gnat.Scatter();
                }
            }
           

            base.OnDestroy(parent);
        }


        public override void Update(Sprite parent)
        {
            // The base update runs every frame, even when this enemy is inactive or disabled.
            base.Update(parent);

            if (!active || !level.CheckEnemyEnabled(parent))
                return;

            // At most one deleted bee is removed per frame; the break is needed because the list
            // is changed inside the foreach. When the last bee goes, the throw block clears and a
            // 60-frame cooldown starts.
            if (beeList.Count > 0 && status != Status.Thrown)
            {
                foreach(var beeMove in beeList)
                {
                    if (beeMove.self.ShouldDelete())
                    {
                        beeList.Remove(beeMove);

                        if(beeList.Count <= 0)
                        {
                            hasThrown = false;
                            beeThrowCooldown = 60;
                        }

                        break;                     
                    }                    
                }
            }
            else if (beeThrowCooldown > 0)
            {
                // The cooldown counts down only on frames when no bees are being checked.
                beeThrowCooldown--;
            }

            if(flashingDelay > 0)
            {
                flashingDelay--;
                // On the frame the count reaches zero the flash turns off and the animation
                // resumes.
                parent.SpriteRenderer.SetUseEffect(flashingDelay > 0);
                self.Animator.active = flashingDelay <= 0;
              
            }

            switch (status)
            {
                case Status.Idle:

                    actionDelay--;
                    // Idle sets no animation itself; the animation was chosen by whatever switched
                    // to Idle.
                    if(actionDelay <= 0)
                    {
                        status = Status.Moving;
                    }

                    break;

                case Status.Moving:

                    if (flashingDelay <= 0)
                    {
                        // Walking is skipped while flashing, so a hit briefly freezes the patrol.
                        UpdateMovement(parent);
                    }


                    break;

                case Status.SpotTarget:
                    actionDelay--;
                    if(actionDelay <= 0)
                    {
                        self.Animator.setAnimation(animAim);
                        status = Status.Aiming;
                        // After the 60-frame pause the hive is created on the enemy and aimed for
                        // 120 frames.
                        sprBeehive = TextureSprite.CreateSprite(level, @"Bullets\beeHive_67x61", 67, 61, self.X, self.Y, self.Layer, true);
                        sprBeehive.setOriginMiddle();
                        sprBeehive.SetCollisionDefinition(new Rectangle(-15, -15, 30, 30));
                        // The unique suffix keeps ids distinct when several hives exist.
                        sprBeehive.spriteID = "thrownBeehive" + self.spriteID + GameInfo.UniqueSpriteId;

                        beehiveMove = new ThrowableBeehive(level, sprBeehive, this);
                        sprBeehive.AddAnimator(beehiveMove);
                        actionDelay = 120;
                    }

                    break;

                case Status.Aiming:


                    // The enemy turns to face the hero every aiming frame.
                    parent.IsFlipped = parent.X > level.hero.X;

                    SetBeehivePos();



                    var heroAnimator = self.Animator;
                    // Each throw sound plays once, on the first frame the aim animation enters
                    // frame 1 or 2.
                    if (heroAnimator.CurrentFrame == 1 && heroAnimator.LastFrame != 1)
                    {
                        AudioManager.PlaySound("TorqueBeeFarmerReadyThrow", "torqueThrow2", -5);
                    }
                    else if (heroAnimator.CurrentFrame == 2 && heroAnimator.LastFrame != 2)
                    {
                        AudioManager.PlaySound("TorqueBeeFarmerReadyThrow", "torqueThrow1", -5);
                    }



                    actionDelay--;
                    if(actionDelay <= 0)
                    {
                        hasThrown = true;
                        // The hive is lifted before Throw, which reads its start position from the
                        // sprite.
                        sprBeehive.Y -= 16;
                        // The two throw angles are mirror images around 270 degrees, 25 degrees
                        // either side, chosen by the hero's side.
                        float aimAngle = Geometry.Rad(295);
                        if(level.hero.X < self.X)
                        {
                            aimAngle = Geometry.Rad(245);
                        }
                        beehiveMove.Throw(12, aimAngle);
                        self.Animator.setAnimation(animThrow);
                        status = Status.Thrown;
                        // After the throw the enemy waits 240 frames before walking again.
                        actionDelay = 240;

                        // Clearing the references means damage handlers no longer touch a hive in
                        // flight.
                        sprBeehive = null;
                        beehiveMove = null;
                    }

                    break;

                case Status.Thrown:
                    actionDelay--;
                    if (actionDelay <= 0)
                    {
                        status = Status.Moving;
                    }
                    break;

                case Status.Hurt:
                    actionDelay--;
                    if(actionDelay <= 0)
                    {
                        status = Status.Idle;
                        self.Animator.setAnimation("idle");
                        // After recovering, the enemy idles for 30 frames plus a random extra
                        // before walking.
                        actionDelay = 30 + Utility.Randomize(30);
                    }

                    break;

                case Status.Dead:
                    // The countdown stops at zero, so the drop, scatter and explosion run only
                    // once.
                    if (actionDelay > 0)
                    {
                        actionDelay--;
                        if (actionDelay <= 0)
                        {
                            DropItem(parent);

                            if (attackingGnatsList != null)
                            {
                                AudioManager.PlaySound("TorqueBeeFarmerSpawnBees", "sndBeeSpawn");
                                foreach (var gnat in attackingGnatsList)
                                {
                                    gnat.Scatter();
                                }
                            }

                            level.effects.CreateExplosionCentered(self.CenterPos, self.Layer, Color.White, self);
                        }
                    }
                    break;

                case Status.GnatAttack:
                    // While gnats are attached, the enemy holds animation 4. The hurt pulse
                    // below only runs while gnats are attached and the enemy is on screen.
                    if(attackingGnatsList != null)
                    {
                        self.Animator.setAnimation(4);

                        if (self.IsInsideView(level))
                        {
                            actionDelay--;
                            if (actionDelay <= 0)
                            {
                                // The hurt pulse repeats every 90 frames plus a random extra of up
                                // to 30.
                                actionDelay = 90 + Utility.Randomize(30);
                                AudioManager.PlaySound("TorqueBeeFarmerGnatAttack", "sndHit");

                                SetShakeAmount(3f, 0);
                                CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 360, 3, 0);
                            }
                        }
                    }


                    break;
             
            }

            // Checked every active frame in any status: overlapping the gunner sprite teleports it
            // away.
            if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
            {
                level.CurrentGunnerMovement.TeleportOutOfDanger();
            }
        }


        /// <summary>
        /// Places the held hive at the hand for the current aim frame. Offsets are written for the
        /// flipped sprite and mirrored otherwise: frame 1 gives (44, -26) when flipped and (-44,
        /// -26) when not. Any other frame leaves the hive on the sprite's position.
        /// </summary>
        void SetBeehivePos()
        {
            Vector2 offset = Vector2.Zero;

            int flipped = -1;
            if (self.IsFlipped)
                flipped = 1;

            switch (self.Animator.CurrentFrame)
            {
                case 0:
                    offset = new Vector2(-34, -20);
                    break;
                case 1:
                    offset = new Vector2(44, -26);
                    break;
                case 2:
                    offset = new Vector2(46, -24);
                    break;
            }

            offset.X = offset.X * flipped;

            beehiveMove.self.SetPosition(self.Pos + offset);
            // One above the enemy's depth draws the hive in front of it.
            beehiveMove.self.zOrder = self.zOrder + 1;
        }


        /// <summary>
        /// Decides between spotting the hero and walking one pixel. Spotting needs the hero within
        /// 256 pixels, on the side the enemy faces, higher on screen, with no throw outstanding and
        /// the cooldown at zero. Otherwise a hero within 350 pixels under the same side and height
        /// rules becomes the walk target. When a step fails or reaches the target, the enemy idles
        /// and picks a new target past the edge of its patrol rectangle.
        /// </summary>
        private void UpdateMovement(Sprite parent)
        {

            TextureSprite hero = level.hero;
            float heroDis = Geometry.PointDistance(self.Pos, hero.Pos);

            bool isHeroFacedToMe;

            // Flipped is the facing set when walking left, so this checks whether the hero is on
            // the side the enemy faces.
            if (self.IsFlipped)
            {
                isHeroFacedToMe = hero.X < self.X;
            }
            else
            {
                isHeroFacedToMe = hero.X > self.X;
            }



            // A hero 200 pixels away, in front and above, with no bees out, is spotted; at 300
            // pixels the enemy only walks toward him.
            bool hasFoundHero = (heroDis < 256 && isHeroFacedToMe && !hasThrown && hero.Y < self.Y && beeThrowCooldown <= 0);

            // start throw sequence
            if (hasFoundHero)
            {
                status = Status.SpotTarget;
                AudioManager.PlaySound("TorqueBeeFarmerSpotTarget", "torqueSeen");
                self.Animator.setAnimation(animIdle);

                var smash = new StretchTweenEffect(level, self);
                smash.PerformStretch(0.1f);
                self.AddAnimator(smash);

                actionDelay = 60;
            }
            else
            {
                if (heroDis < 350 && isHeroFacedToMe && hero.Y < self.Y)
                    targetPosX = level.hero.X;

                int steps = 0;
                if (parent.X < targetPosX)
                    steps = 1;
                else
                    steps = -1;

                bool hasMoved = TryWalk(steps, parent);

                // A step that reaches or passes the target also ends the walk: with a target of
                // 100, moving from 99 to 100 stops it.
                if (steps > 0) //moving right
                {
                    if (parent.X >= targetPosX)
                        hasMoved = false;
                }
                else //moving left
                {
                    if (parent.X <= targetPosX)
                        hasMoved = false;
                }



                if (hasMoved)
                {
                    self.Animator.setAnimation(animMove);
                }
                else
                {
                    status = Status.Idle;

                    self.Animator.setAnimation(animIdle);
                    if (!self.IsFlipped)
                    {
                        // Facing right, the new target is up to 16 pixels past the rectangle's
                        // left edge. TryWalk stops at that edge, so the enemy turns around and
                        // walks back to it.
                        targetPosX = self.definedRectangles[0].Left - Utility.Randomize(16);
                    }
                    else
                    {
                        targetPosX = self.definedRectangles[0].Right + Utility.Randomize(16);
                    }


                    // Idle then lasts 90 frames plus a random extra of up to 60.
                    actionDelay = 90 + Utility.Randomize(60);
                }
            }
        }


        /// <summary>
        /// Attaches ten dark gnats and switches to GnatAttack. Update never leaves that status
        /// itself; only a killing hit moves it to Dead.
        /// </summary>
        public void SpawnDarkGnats()
        {
            attackingGnatsList = new List<DarkGnatGnawer>();

            for (int i = 0; i < 10; i++)
            {
                // Each gnat starts within about 8 pixels horizontally and 4 vertically of the
                // enemy's centre.
                TextureSprite newGnatSprite = TextureSprite.CreateSprite(level, "blackPixel", 2, 2, self.CenterX + 8 - Utility.Randomize(16), self.CenterY - 4 + Utility.Randomize(8), self.Layer, true);
                DarkGnatGnawer gnatMovement = new DarkGnatGnawer(level, newGnatSprite, self);
                newGnatSprite.AddAnimator(gnatMovement);
                newGnatSprite.SetScale(3);
                newGnatSprite.setOriginMiddle();

                attackingGnatsList.Add(gnatMovement);

            }
            // The gnats strip the armor, so bullets deal damage from now on.
            LoseArmor();
            bulletCollision = BulletCollisionType.Destroy;
            status = Status.GnatAttack;
        }

        /// <summary>
        /// Refreshes left and right collision and moves one pixel in the sign of steps. A move
        /// needs three things: no wall flag on that side (index 2 for left, 0 for right), the
        /// level's tile check for that side to pass, and the collision box to stay inside the first
        /// defined rectangle. When doDirection is set it also turns the sprite toward the move.
        /// Returns whether the sprite moved; zero steps never moves.
        /// </summary>
        private bool TryWalk(int steps, Sprite parent, bool doDirection = true)
        {
            level.col.CheckLeft(parent, gravity);
            level.col.CheckRight(parent, gravity);

            //check left/right collision
            if (steps < 0)
            {
                if (!gravity.collision[2] && level.col.IsLeftTileNotEmpty(parent, gravity))
                {
                    if (parent.collisionRect.Left > self.definedRectangles[0].Left)
                    {
                        if (doDirection)
                            parent.flipped = SpriteEffects.FlipHorizontally;
                       
                        parent.X--;
                        return true;
                    }
                }

            }
            else if (steps > 0)
            {
                if (!gravity.collision[0] && level.col.IsRightTileNotEmpty(parent,gravity,0))
                {
                    if (parent.collisionRect.Right < self.definedRectangles[0].Right)
                    {
                        if(doDirection)
                            parent.flipped = SpriteEffects.None;
                       
                        parent.X++;
                        return true;
                    }
                }
            }

            return false;
        }



    }
}
