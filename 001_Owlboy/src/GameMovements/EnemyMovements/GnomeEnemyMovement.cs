/*
 * Drives one gnome enemy through a state machine kept in status: 0 patrols on the ground and
 * watches for the hero landing nearby or flying, 1 plays the surprised animations while a cutscene
 * holds the hero, 2 chases the target with jumps, drops and occasional jumps to fixed spawn
 * points, and 3 plays the eating sequence after touching the hero. A GnomeManager found in
 * LoadAdditionalContent supplies HeroIsInside, which gates spotting and the attack sound, and
 * starts the chase music. Gnomes coordinate through the shared enemyList: the gnome that spots the
 * hero puts every listed gnome into status 1, and the one that eats the hero sets every other
 * gnome's health to 0. Walking distance per frame comes from CalculateStepFrame, and TryWalk and
 * SearchForLedge test the tile ahead with the level's collision helpers.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using Owlboy.LightSystem.LightSources;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GnomeEnemyMovement : EnemyCanPickUp
    {

        /// <summary>
        /// Gravity of this gnome; its collision array is read here as 0 = blocked on the right, 2 =
        /// blocked on the left and 3 = touching the ground.
        /// </summary>
        Gravity gravity;
        /// <summary>
        /// Sprite whose distance triggers the alert and which the gnome chases in status 2; the eat
        /// check and the closest-gnome search use level.hero instead.
        /// </summary>
        Sprite target;
        public TextureSpriteAnimator animations;
        /// <summary>
        /// Shared enemy sprites, scanned for other GnomeEnemyMovement animators when alerting or
        /// when one gnome eats the hero.
        /// </summary>
        SortedList<string, Sprite> enemyList;
        /// <summary>
        /// Per-instance generator used only for accel; every other roll uses GameInfo.random.
        /// </summary>
        private Random random;
        NormalExplosionCreator explosions;

        /// <summary>
        /// Patrol direction in status 0; set toward the hero on spotting and reversed when TryWalk
        /// fails.
        /// </summary>
        bool goLeft;
        public bool chase;
        public bool eaten;
        TextureSprite sprLight;
        PulseLight light;
        public bool spottedOtus;

        /// <summary>
        /// Movement read by the spotting checks; starts as the constructor's otusMovement and is
        /// replaced by level.heroMove when the alert fires.
        /// </summary>
        PlatformMovement heroMove;
        /// <summary>
        /// Whether heroMove was off the ground at the end of the previous Update; together with a
        /// current ground contact it marks the frame the hero lands.
        /// </summary>
        bool heroIsJumping;
        /// <summary>
        /// Horizontal speed in pixels per frame used in status 2; only its whole part moves the
        /// sprite, the fraction carries over to later frames.
        /// </summary>
        float velocity;
        float velocityMax;
        public bool otusHasBeenEaten;
        float accel;
        /// <summary>
        /// Used by Update as 0 patrol, 1 alerted, 2 chasing, 3 eating the hero, 4 idle pose; the
        /// switch handles no other values.
        /// </summary>
        public int status;
        /// <summary>
        /// Frames left of the hurt render effect started by bulletDamage.
        /// </summary>
        int hurtCooldown;
        /// <summary>
        /// Frames the patrol stands still before walking again.
        /// </summary>
        int walkCooldown;
        /// <summary>
        /// Starts at 0, so the first grounded chase frame already runs the downward push.
        /// </summary>
        int jumpDownCooldown;
        List<Vector2> listOfSpawnpoints;
        Option<GnomeManager> gnomeManager;

        int walkSoundCooldown = 30;
        /// <summary>
        /// Set by a spot; while true the walk animation slows and a new spot needs the hero behind
        /// the gnome.
        /// </summary>
        bool onAlert;
        /// <summary>
        /// Frames of hero flight tolerated before the gnomes are alerted; reset to 150 when the
        /// hero is on the ground.
        /// </summary>
        int flyingDelay;

        /// <summary>
        /// Chase frames before the first spawn-point check; later waits are 60 to 119 frames.
        /// </summary>
        int respawnCooldown = 240;

        public GnomeEnemyMovement(Level level, TextureSprite self, Gravity g, TextureSpriteAnimator anims, Sprite target, SortedList<string, Sprite> enemList, NormalExplosionCreator explosions, PlatformMovement otusMovement) : base (level, self)
        {
            this.target = target;
            this.explosions = explosions;
            // Update does nothing while active is false.
            active = false;
            gravity = g;
            animations = anims;
            enemyList = enemList;
            health = 3;
            enemyDamage = 0;
            heroCollisionSoundEffect = "strike2";
            random = new Random();
            goLeft = true;
            chase = false;
            velocity = 0;
            eaten = false;
            AlwaysPush = false;
            spottedOtus = false;
            heroMove = otusMovement;
            otusHasBeenEaten = false;
            // Ranges from 0.1 up to just under 0.4; the ground chase doubles it.
            accel = 0.1f + 0.3f*(float)random.NextDouble();
            // Next(3) yields 0 to 2, so the ground speed cap is 1, 2 or 3.
            velocityMax = 1 + GameInfo.random.Next(3);
            InvulnerableToPunch = true;
            bulletCollision = BulletCollisionType.Destroy;
            listOfSpawnpoints = new List<Vector2>();
            // World positions ordered mostly from largest Y to smallest; the respawn search takes
            // the first suitable one, so the lowest point above the target is tried first.
            listOfSpawnpoints.Add(new Vector2(9420, 3440));
            listOfSpawnpoints.Add(new Vector2(8800, 3430));
            listOfSpawnpoints.Add(new Vector2(8790, 3130));
            listOfSpawnpoints.Add(new Vector2(9400, 3040));
            listOfSpawnpoints.Add(new Vector2(9050, 2900));
            listOfSpawnpoints.Add(new Vector2(9350, 2610));
            listOfSpawnpoints.Add(new Vector2(8990, 2470));
            listOfSpawnpoints.Add(new Vector2(9250, 2320));

            // Hidden light sprite that the patrol keeps 32 px above the gnome, pulsing toward
            // radius 45.
            sprLight = TextureSprite.CreateSprite(level, "Misc\\Lights\\light_150", 150, 150, self.X, self.Y, self.Layer, true);
            sprLight.setOriginMiddle();
            sprLight.Visible = false;
            light = new PulseLight(level, sprLight, false, 0f);
            light.SetTargetRadius(45);
            sprLight.AddAnimator(light);

            flyingDelay = 150;
        }

        public override void LoadAdditionalContent()
        {
            // Must run before Update, which reads gnomeManager.Value without checking; the gnome
            // also registers itself in the manager's list.
            gnomeManager = level.npcList["GnomeManager"].TryGetAnimator<GnomeManager>();
            if (!gnomeManager.HasValue)
            {
                throw new ArgumentException("Create an NPC sprite with a GnomeManager movement in the map");
            }
            gnomeManager.Value.AddToGnomeList(this);
            base.LoadAdditionalContent();
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Hits after death are ignored; otherwise the base handling runs with damage 0
            // whatever damage was passed, the gnome keeps a quarter of its speed, and the render
            // effect stays on for 10 frames.
            if(health > 0)
            {
                base.bulletDamage(bullet, parent, 0, isProjectile, null);
                velocity /= 4;
                hurtCooldown = 10;
                parent.SpriteRenderer.SetUseEffect(true);
            }
        }

        public override void Update(Sprite parent)
        {
            TextureSprite parentS = parent as TextureSprite;
            if (active)
            {

                bool heroIsInside = gnomeManager.Value.HeroIsInside;

                // Any overlap with the gunner sprite teleports the gunner away, checked every
                // active frame before the state handling.
                if(level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                {
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                }

                // Counts the hurt effect down and switches the render effect off on the frame it
                // reaches 0.
                if (hurtCooldown > 0)
                {
                    hurtCooldown--;
                    if (hurtCooldown <= 0)
                    {
                        parent.SpriteRenderer.SetUseEffect(false);
                    }
                }

                // Health reaches 0 here either from damage or from another gnome eating the hero;
                // the sprite is destroyed with a sound and an explosion at its centre.
                if (health <= 0)
                {
                    //die
                    AudioManager.PlaySound("GnomeEnemyDestroy", "strike");
                    explosions.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 0);
                    parentS.destroy();
                }
                else
                {
                    // Touching the hero in any status but 3 or 4 eats it; setting status 3 keeps
                    // this block from running again on later frames.
                    if(status != 3 && status != 4 && parentS.collisionRect.Intersects(level.hero.collisionRect))
                    {
                        //eat hero
                        foreach(Sprite sprite in enemyList.Values)
                        {
                            foreach(SpriteAnimator animator in sprite.SpriteAnimators)
                            {
                                GnomeEnemyMovement gnome = animator as GnomeEnemyMovement;
                                if(gnome != null && gnome != this)
                                {
                                    gnome.health = 0;
                                }
                            }
                        }
                        animations.setAnimation(11);
                        status = 3;
                        level.hero.Visible = false;
                        AudioManager.PlaySound("GnomeEnemyEatHero", heroCollisionSoundEffect);
                        level.heroMove.SetDeathEffect(Owlboy.Screens.DeathEffect.EatenByGnome, parentS);
                        level.heroMove.HurtPlayer(10000, false, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
                        // The gnome moves from spriteLayer to deathlayer and the camera follows
                        // it.
                        level.layerDictionary["deathlayer"].AddSprite(parentS);
                        level.spriteLayer.RemoveSprite(parentS);
                        level.cam.setTarget(parent);
                    }
                    

                    if (walkCooldown > 0)
                    {
                        walkCooldown--;
                    }

                    switch (status)
                    {
                        // Patrol runs only while the sprite is visible.
                        case 0:
                            if (parent.Visible)
                            {
                                // Landing check: the hero was airborne last frame and touches
                                // ground now inside the first defined rectangle; skipped when
                                // definedRectangles is null.
                                if (self.definedRectangles != null && heroIsJumping && heroMove.self.collisionRect.Intersects(self.definedRectangles[0]) && heroMove.gravity.collision[3])
                                {
                                    // A new spot is taken when not yet on alert, or when the hero
                                    // is behind the way the gnome faces; a landing pauses walking
                                    // 45 frames, a flight in view 180.
                                    if (!onAlert || (goLeft && heroMove.self.X > self.X) || (!goLeft && heroMove.self.X < self.X))
                                    {
                                        walkCooldown = 45;
                                        AudioManager.PlaySound("GnomeEnemySpottedHero", "spot");
                                        animations.setAnimation(14);
                                        goLeft = heroMove.self.X <= self.X;
                                        self.IsFlipped = goLeft;
                                        onAlert = true;
                                    }
                                    
                                }
                                if (self.IsInsideView(level) && level.heroMove.IsFlying)
                                {
                                    if (!onAlert || (goLeft && heroMove.self.X > self.X) || (!goLeft && heroMove.self.X < self.X))
                                    {
                                        walkCooldown = 180;
                                        AudioManager.PlaySound("GnomeEnemySpottedHero", "spot");
                                        animations.setAnimation(14);
                                        goLeft = heroMove.self.X <= self.X;
                                        self.IsFlipped = goLeft;
                                        onAlert = true;
                                    }
                                }
                                // While on alert the walk animation's speed value drops 0.001 per
                                // frame until it is no longer above 0.04; from 0.15 that takes
                                // about 110 frames, and a failed step resets it to 0.15.
                                if (onAlert)
                                {
                                    float speed = animations.GetAnimationSpeed(5);
                                    if(speed > 0.04f)
                                        animations.setAnimationSpeed(5, speed-0.001f);
                                }
                                // The first walking frame only starts animation 5; after that
                                // CalculateStepFrame gives the pixels to move this frame.
                                if (walkCooldown <= 0)
                                {
                                    int stepFrame;
                                    bool success;
                                    if (goLeft)
                                    {
                                        parent.IsFlipped = true;
                                        stepFrame = 0;

                                        if (animations.CurrentAnimation != 5)
                                        {
                                            animations.setAnimation(5);
                                        }
                                        else
                                        {
                                            stepFrame = CalculateStepFrame();
                                        }

                                        // Each pixel is tried with TryWalk; a failure turns the
                                        // gnome around, clears the alert and idles it 60 to 89
                                        // frames, but the remaining iterations still try the old
                                        // direction, so the turn shows from the next frame.
                                        while (stepFrame > 0)
                                        {
                                            success = TryWalk(-1, parent, false);

                                            if (!success)
                                            {
                                                walkCooldown = 60 + GameInfo.random.Next(30);
                                                animations.setAnimation(1);
                                                animations.setAnimationSpeed(5, 0.15f);
                                                onAlert = false;
                                                goLeft = false;
                                            }
                                            stepFrame--;
                                        }
                                    }
                                    else
                                    {
                                        parent.IsFlipped = false;
                                        stepFrame = 0;

                                        if (animations.CurrentAnimation != 5)
                                        {
                                            animations.setAnimation(5);
                                        }
                                        else
                                        {
                                            stepFrame = CalculateStepFrame();
                                        }
                                        while (stepFrame > 0)
                                        {
                                            success = TryWalk(1, parent, false);
                                            if (!success)
                                            {
                                                walkCooldown = 60 + GameInfo.random.Next(30);
                                                animations.setAnimation(1);
                                                animations.setAnimationSpeed(5, 0.15f);
                                                goLeft = true;
                                                onAlert = false;
                                            }
                                            stepFrame--;
                                        }

                                    }
                                }
                                sprLight.X = parent.X;
                                sprLight.Y = parent.Y - 32;


                                if (heroIsInside)
                                {
                                    int distanceFromHero = (int)Math.Sqrt(Math.Pow((parent.X - target.X), 2) + Math.Pow((parent.Y - target.Y), 2));
                                    // 100 keeps the gunner out of the 50 px test when there is no
                                    // gunner.
                                    int distanceFromGunner = 100;
                                    if (level.sprGunner != null)
                                    {
                                        distanceFromGunner = (int)Math.Sqrt(Math.Pow((parent.X - level.sprGunner.X), 2) + Math.Pow((parent.Y - level.sprGunner.Y), 2));
                                    }
                                    // Flight counts flyingDelay down one per frame and rolling
                                    // sets it to 1; a grounded hero resets it to 150. Example: 150
                                    // frames of flight without landing bring it to 0, and a roll
                                    // alerts on the next flying frame.
                                    if (heroMove.IsFlying)
                                    {
                                        flyingDelay--;
                                        if (level.heroMove.IsRolling)
                                        {
                                            flyingDelay = 1;
                                        }
                                    }
                                    else if(heroMove.gravity.CheckBottom(null))
                                    {
                                        flyingDelay = 150;
                                    }

                                    // Any of the three conditions alerts every gnome at once.
                                    if (distanceFromHero < 50 || (distanceFromGunner < 50) || flyingDelay <= 0)
                                    {
                                        parent.IsFlipped = target.X < parent.X;
                                        status = 1;
                                        AudioManager.PlaySound("GnomeEnemySurprised", "sndGnomeSpotted");
                                        animations.setAnimation(6);
                                        // When a DarknessControl NPC has that movement, darkness
                                        // is spread over everything with target alpha percent 0.
                                        Option<DarknessControlMovement> darknessControls = level.npcList["DarknessControl"].TryGetAnimator<DarknessControlMovement>();
                                        if (darknessControls.HasValue)
                                        {
                                            DarknessControlMovement darkness = darknessControls.Value;
                                            darkness.darknessAllOver = true;
                                            darkness.SetTargetAlphaPercent(0);
                                        }

                                        // Starts from this gnome's own distance to level.hero and
                                        // replaces it with any listed gnome that is closer; the
                                        // same loop sets every listed gnome to status 1 and
                                        // animation 6.
                                        Sprite closestGnome = parent;
                                        Vector2 pointA = new Vector2(level.hero.X, level.hero.Y);
                                        Vector2 pointB = new Vector2(parent.X, parent.Y);
                                        float closestDistanceToGnome = Vector2.Distance(pointA, pointB);

                                        foreach (Sprite enem in enemyList.Values)
                                        {
                                            foreach (SpriteAnimator animator in enem.SpriteAnimators)
                                            {
                                                GnomeEnemyMovement gnome = animator as GnomeEnemyMovement;
                                                if (gnome != null)
                                                {
                                                    gnome.status = 1;
                                                    gnome.animations.setAnimation(6);
                                                    pointB = new Vector2(enem.X, enem.Y);
                                                    float distanceToGnome = Vector2.Distance(pointA, pointB);
                                                    if (distanceToGnome < closestDistanceToGnome)
                                                    {
                                                        closestDistanceToGnome = distanceToGnome;
                                                        closestGnome = enem;
                                                    }
                                                }

                                            }
                                        }

                                        // Cutscene bars and disabled input are requested under the
                                        // key "gnome", which case 1 cancels with the same key; the
                                        // hero is held in the air by zeroing gravity pull, delay,
                                        // force and horizontal speed.
                                        AudioManager.StopMusic();
                                        level.CutsceneManager.RequestCutsceneBars("gnome");
                                        level.cam.setTarget(closestGnome);
                                        heroMove = level.heroMove;
                                        heroMove.InputDisabled.AddRequest("gnome");
                                        heroMove.IsFlying = true;
                                        heroMove.gravity.MaxPull = 0;
                                        heroMove.gravity.PullDelay = 0;
                                        heroMove.gravity.force = 0;
                                        heroMove.horizontalSpeed = 0;
                                    }
                                }
                            }
                            break;
                        case 1:
                            // Waits for animation 6 to finish, switches to 7, and leaves status 1
                            // only once animation 7 reaches frame 2.
                            if (animations.CurrentAnimation == 6 && animations.AnimationFinished)
                            {
                                animations.setAnimation(7);
                                break;
                            }
                            else if (animations.CurrentAnimation != 7 || animations.CurrentFrame < 2)
                                break;

                                status = 2;
                                level.CutsceneManager.CancelCutsceneBarRequest("gnome");
                                level.heroMove.InputDisabled.CancelRequest("gnome");

                                
                                // Camera returns to the hero before the chase music starts.
                                level.cam.setTarget(level.hero);

                                if (gnomeManager.HasValue)
                                {
                                    gnomeManager.Value.StartChaseMusic();
                                }
                                animations.setAnimation(8);
                            
                            break;
                        case 2:
                            //move towards hero

                            if (respawnCooldown > 0)
                            {
                                respawnCooldown--;
                            }
                            else
                            {
                                // After the cooldown, a gnome below the target and not close to
                                // the view moves to the first spawn point above the target and
                                // outside the current view that passes a roll; Next(100) >= 33
                                // passes 67 of 100 values. Example: with the target at Y 3000 the
                                // points at 2900, 2610, 2470 and 2320 qualify in that order, so
                                // 2900 is taken two times in three when off screen.
                                respawnCooldown = 60 + GameInfo.random.Next(60);
                                if (parent.Y > target.Y && !level.cam.IsCloseWithinView(parent.X, parent.Y))
                                {
                                    foreach (Vector2 spawnpoint in listOfSpawnpoints)
                                    {
                                        int sX = (int)spawnpoint.X;
                                        int sY = (int)spawnpoint.Y;
                                        if (sY < target.Y && !level.cam.IsInCurrentView(sX, sY))
                                        {
                                            int percentChanceToSpawn = GameInfo.random.Next(100);
                                            if (percentChanceToSpawn >= 33)
                                            {
                                                parent.X = sX;
                                                parent.Y = sY;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Replays the attack sound whenever it has stopped, so it sounds
                            // continuously during the chase.
                            if(!AudioManager.isSoundPlaying("sndGnomeAttack"))
                                AudioManager.PlaySound("GnomeEnemyAttack", "sndGnomeAttack");
                            // In the air the animation shows rising (force below 0) or falling,
                            // and velocity is steered toward the target.
                            if (!gravity.collision[3])
                            {
                                if (gravity.force < 0)
                                {
                                    animations.setAnimation(9);
                                }
                                else
                                {
                                    animations.setAnimation(10);
                                }
                                // Air steering adds accel only while below 3 in that direction, so
                                // speed can end up to one accel beyond 3.
                                if (target.X < parent.X && velocity > -3)
                                    velocity -= accel;
                                if (target.X > parent.X && velocity < 3)
                                    velocity += accel;
                            }
                            else
                            {
                                if (animations.CurrentAnimation != 7)
                                {
                                    animations.setAnimation(8);
                                }

                                // Standing within 8 px horizontally, the gnome stops and jumps
                                // with force -6 if the target is more than 16 px higher.
                                int heroXDistance = parent.X - target.X;
                                if (Math.Abs(heroXDistance) < 8)
                                {
                                    if (target.Y < parent.Y - 16)
                                    {
                                        gravity.force = -6;
                                        velocity = 0;
                                    }
                                }
                                else if (gravity.collision[3])
                                {
                                    // On the ground the gnome speeds up by twice accel toward
                                    // velocityMax and jumps with force -6 when SearchForLedge
                                    // finds no open tile ahead and the target is higher.
                                    if (target.X < parent.X)
                                    {
                                        
                                        if (velocity > -velocityMax)
                                            velocity -= accel*2f;
                                        bool ledge = SearchForLedge(-1, parent);
                                        if (!ledge)
                                        {
                                            if (target.Y < parent.Y)
                                                gravity.force = -6;
                                        }
                                    }
                                    else
                                    {
                                        if (velocity < velocityMax)
                                            velocity += accel*2f;
                                        bool ledge = SearchForLedge(1, parent);
                                        if (!ledge)
                                        {
                                            if (target.Y < parent.Y)
                                                gravity.force = -6;
                                        }
                                    }
                                    // Every 31 grounded chase frames the gnome is pushed 2 px down
                                    // with force 1 and a MaxHeight 6 px short of one tile lower,
                                    // then FixBottom places it; this runs whatever the target's
                                    // height.
                                    jumpDownCooldown--;
                                    if (jumpDownCooldown < 0)
                                    {
                                        jumpDownCooldown = 30;
                                        parentS.Y += 2;
                                        gravity.MaxHeight = parentS.Y + Tile.tileHeight - 6;
                                        gravity.force = 1;
                                        level.col.FixBottom(parentS, gravity); //sets the gnome into the correct y position
                                    }
                                }
                            }
                            
                            // Moves one pixel per whole unit of velocity, rechecking walls before
                            // each; velocity -2.7 moves 2 px left and stays -2.7. A wall ends the
                            // loop, applying the same downward push if the target is not more than
                            // 16 px above.
                            for (int i=0; i < Math.Floor(Math.Abs(velocity)); i++)
                            {
                                level.col.CheckLeft(parent, gravity);
                                level.col.CheckRight(parent, gravity);
                                if (velocity < 0)
                                {
                                    parent.flipped = SpriteEffects.FlipHorizontally;
                                    if (!gravity.collision[2])
                                    {
                                        parent.X--;
                                    }
                                    else
                                    {
                                        if (target.Y > parent.Y - 16)
                                        {
                                            parentS.Y += 2;
                                            gravity.MaxHeight = parentS.Y + Tile.tileHeight - 6;
                                            gravity.force = 1;
                                            level.col.FixBottom(parentS, gravity); //sets the gnome into the correct y position
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    parent.flipped = SpriteEffects.None;
                                    if (!gravity.collision[0])
                                    {
                                        parent.X++;
                                    }
                                    else
                                    {
                                        if (target.Y > parent.Y - 16)
                                        {
                                            parentS.Y += 2;
                                            gravity.MaxHeight = parentS.Y + Tile.tileHeight - 6;
                                            gravity.force = 1;
                                            level.col.FixBottom(parentS, gravity);
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case 3:
                            // Stops the chase sound, plays animation 11 to its end, then holds
                            // animation 12.
                            if (AudioManager.isSoundPlaying("sndGnomeAttack"))
                                AudioManager.stopSound("sndGnomeAttack");
                                    if (animations.CurrentAnimation != 12)
                                    {
                                        if (animations.CurrentAnimation == 11)
                                        {
                                            if (animations.AnimationFinished)
                                            {
                                                animations.setAnimation(12);
                                            }
                                        }
                                    }
                            break;

                        case 4:
                            // Holds animation 1 every frame; this method never moves status out of
                            // 4.
                            animations.setAnimation(1);
                            break;
                    }
                }
                // Leaving the manager's area silences the chase sound even if gnomes are still
                // chasing.
                if(!gnomeManager.Value.HeroIsInside && AudioManager.isSoundPlaying("sndGnomeAttack"))
                    AudioManager.stopSound("sndGnomeAttack");
                // Recorded last so the next frame's landing check compares against this frame's
                // ground contact.
                heroIsJumping = !heroMove.gravity.collision[3];
            }
        }

        /// <summary>
        /// Returns pixels to walk this frame from the walk animation's frame, only on a frame
        /// change, otherwise 0. Frames 0 and 4 give 5, 1 and 5 give 1 with a step sound, 2 and 6
        /// give 2, 3 and 7 give 3, others 0, so one 8-frame cycle covers 22 px.
        /// </summary>
        private int CalculateStepFrame()
        {
            int frame = 0;
            bool step = false;
            if (animations.CurrentFrame != animations.LastFrame)
            {
                switch (animations.CurrentFrame)
                {
                    case 0: frame = 5; break;
                    case 1: frame = 1; step = true; break;
                    case 2: frame = 2; break;
                    case 3: frame = 3; break;
                    case 4: frame = 5; break;
                    case 5: frame = 1; step = true; break;
                    case 6: frame = 2; break;
                    case 7: frame = 3; break;
                }
                // Step sounds play only while the gnome is in view and its alpha is not negative.
                if (step && self.IsInsideView(level) && self.Alpha >= 0)
                {
                    string[] otherSounds = { "sndGnomeStep02", "sndGnomeStep03", "sndGnomeStep04" };
                    AudioManager.PlayRandomSound("sndGnomeStep01", otherSounds);
                }
            }
            return frame;
        }

        /// <summary>
        /// Moves one pixel in the direction of the sign of steps when that side is not blocked and
        /// the tile there is reported not empty; otherwise returns false, including for steps 0.
        /// </summary>
        private bool TryWalk(int steps, Sprite parent, bool doDirection)
        {
            level.col.CheckLeft(parent, gravity);
            level.col.CheckRight(parent, gravity);
            if (steps < 0 && !gravity.collision[2] && level.col.IsLeftTileNotEmpty(parent, gravity, 0))
            {
                parent.X--;
                return true;
            }
            else if (steps > 0 && !gravity.collision[0] && level.col.IsRightTileNotEmpty(parent, gravity, 0))
            {
                parent.X++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as TryWalk without moving; the chase jumps when this returns false and the
        /// target is higher.
        /// </summary>
        private bool SearchForLedge(int steps, Sprite parent)
        {
            level.col.CheckLeft(parent, gravity);
            level.col.CheckRight(parent, gravity);
            if (steps < 0 && !gravity.collision[2] && level.col.IsLeftTileNotEmpty(parent, gravity, 0))
            {
                return true;
            }
            else if (steps > 0 && !gravity.collision[0] && level.col.IsRightTileNotEmpty(parent, gravity, 0))
            {
                return true;
            }
            return false;
        }
    }
}
