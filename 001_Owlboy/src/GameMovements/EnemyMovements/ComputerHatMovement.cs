/*
 * Drives a miniboss's hat through its life: riding on the boss, being shot off, lying on the floor
 * as something to stand on, being stomped, and finally being destroyed to start the boss's second
 * stage. While worn, it copies the boss sprite's position and flip each step and adds
 * per-animation pixel offsets. Bullet hits raise a counter and drain the boss HP bar; at 45, a
 * ScriptedMovement flies the hat along a Bezier path to a fixed floor spot. There, an invisible
 * collider sprite becomes an obstacle, and standing on the hat starts a 60-step spin that costs
 * one of its two Health points.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ComputerHatMovement : BaseEnemyMovement
    {
        private const int XOffset = 0;
        /// <summary>
        /// Vertical offset of the hat above the boss. The constructor and the worn branch of Update
        /// both add it to the boss Y.
        /// </summary>
        private const int YOffset = -170;

        private readonly Pool<ReuseSprite> glowParticles;
        private readonly MiniBossDungeon2 bossMovement;
        /// <summary>
        /// The hat's own gravity, switched on only while the hat is free or killed. Its
        /// collision[3] flag, refreshed by CheckBottom, is what Update treats as having landed.
        /// </summary>
        private readonly Gravity gravity;
        /// <summary>
        /// Invisible sprite that becomes an obstacle while the hat rests on the floor, so
        /// characters can stand on it. It is moved to the hat only while the hat is not spinning.
        /// </summary>
        private readonly TextureSprite sprCollider;
        
        private readonly TextureSpriteAnimator hatAnims;

        /// <summary>
        /// Fetched in LoadAdditionalContent. Setting PutInCeiling to true calls into it, so that
        /// setter must not run with true before content is loaded.
        /// </summary>
        private MinibossComputer computer;

        /// <summary>
        /// Set when someone stands on the hat. While set, the gravity and collider sync are
        /// skipped; it is cleared when dustDelay runs out or when Grabbed changes.
        /// </summary>
        private bool spinning;
        private bool grabbed;
        private bool worn;
        private bool wornLastStep;
        /// <summary>
        /// Set by Kill. Update then only lets the hat fall and explode.
        /// </summary>
        private bool killed;
        private bool inCeiling;
        /// <summary>
        /// Reset whenever ground contact is lost, so the land animation and sound play once per
        /// touchdown.
        /// </summary>
        private bool landed;
        private int damageCooldown;
        /// <summary>
        /// Steps until another shotgun blast can count. It is set to 120 after each counted blast.
        /// </summary>
        private int alphonseHitCooldown;
        /// <summary>
        /// Countdown from 60, started by a press. Reaching zero ends the spin and costs one Health
        /// point.
        /// </summary>
        private int dustDelay;
        /// <summary>
        /// Counts down every active step. While the hat lies loose and unheld, each time it reaches
        /// zero a 7-step flash starts and it resets to 40.
        /// </summary>
        private int timeBeforeFlash;
        /// <summary>
        /// Bullet damage accumulated by DoDamage. It knocks the hat off at 45 and then restarts
        /// from 0.
        /// </summary>
        private int hits;
        private int screwOffset;
        private int glowDelay;
        /// <summary>
        /// Steps of renderer effect left. While nonzero, it also blocks the knock-off check in
        /// DoDamage.
        /// </summary>
        public int flashingDelay;

        /// <summary>
        /// The sprite that pressed the hat. If it leaves the hat while the pressed animation plays,
        /// the boom animation starts.
        /// </summary>
        private TextureSprite sprOnTop;

        public ComputerHatMovement(Level level, TextureSprite self, MiniBossDungeon2 bossMovement) : base( level.sprites, self )
        {
            this.bossMovement = bossMovement;
            this.hero = level.hero;

            // Health counts the presses left before destruction, here two. The inherited health
            // field set below is a separate value.
            Health = 2;
            canBeTangled = false;
            health = 1;
            // Seven hat animations, indexed 0 to 6. Other code here selects them both by index and
            // by name; for example, index 3 is spin and 6 is land.
            this.hatAnims = new TextureSpriteAnimator( level.sprites, 7 );
            this.hatAnims.setAnimationDetails( 0, 1, -1, 0, 0, -1, "idle", 0, null );
            this.hatAnims.setAnimationDetails( 1, 1, -1, 0, 0, -1, "leanBack", 0, null );
            this.hatAnims.setAnimationDetails( 2, 1, -1, 0, 0, -1, "leanForward", 0, null );
            this.hatAnims.setAnimationDetails( 3, 8, -1, 0, 0.12f, -1, "spin", 0, null );
            this.hatAnims.setAnimationDetails( 4, 3, 0, 0, 0.09f, -1, "pressed", 0, null );
            this.hatAnims.setAnimationDetails( 5, 12, -1, 3, 0.16f, -1, "boom", 0, null );
            this.hatAnims.setAnimationDetails( 6, 6, 0, 0, 0.09f, 0, "land", 0, null );
            this.hatAnims.active = true;
            self.AddAnimator(this.hatAnims);

            self.X = bossMovement.self.X;
            // The hat starts above the boss, at the boss Y plus -170.
            self.Y = bossMovement.self.Y + YOffset;

            self.spriteID = "MinibossHat";
            self.setOriginMiddle();
            self.collisionDefinition = new Rectangle( -9, -15, 18, 32 );
            gravity = MovementCreator.CreateGravityMovement(level, self, 3);
            self.AddAnimator(gravity);

            bulletCollision = BulletCollisionType.Destroy;
            InvulnerableToPunch = true;

            // Registered as an enemy by spriteID. PutInCeiling removes it again by the same key.
            level.AddToEnemyList(self);

            sprCollider = TextureSprite.CreateSprite( level, "white", 10, 10, self.X, self.Y, level.spriteLayer, true );
            this.sprCollider.origin = self.origin;
            // The collider box is 24 wide and spans from 12 to 1 pixel above the origin: the
            // surface that can be stood on.
            this.sprCollider.collisionDefinition = new Rectangle( -12, -12, 24, 11 );
            this.sprCollider.spriteID = "hatScrew";
            this.sprCollider.Alpha = 0.0f;
            this.sprCollider.zOrder = 1000000;

            // The IsWorn setter places the hat in front on the sprite layer. It reads
            // PutInCeiling, which is still false at this point.
            IsWorn = true;
            IsLoose = true;

            // One obstacle rectangle equal to the collision box. Update offsets it by the hat
            // position when pushing the hero clear.
            sprCollider.ObstacleCollisionList = new Rectangle[1];
            sprCollider.ObstacleCollisionList[0] = sprCollider.collisionDefinition;
            level.AddToObstacleList( sprCollider );

            // The collider carries its own gravity, which this class never activates; Update moves
            // the collider by copying the hat position instead.
            Gravity gr = MovementCreator.CreateGravityMovement( level, sprCollider, -7 );
            gr.active = false;
            sprCollider.AddAnimator(gr);

            // Updates continue off screen, keeping the hat in step with the boss and its flight.
            self.UpdateOffscreen = true;

            // Registers the event that Update starts each time the hat is pressed.
            LevelCreator.AddEvent( level, "Dungeon2Lava/hatAttacked" );

            level.effects.PrepareMetalDebris(50);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Requires a Computer NPC with a MinibossComputer animator; PutInCeiling(true) depends
            // on this field.
            this.computer = this.level.npcList["Computer"].MustGetAnimator<MinibossComputer>();
        }

        public int Hits
        {
            get { return hits; }
            set { hits = value; }
        }

        public override void bulletDamage( BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null )
        {
            // Refreshes ground contact first, so the airborne test in DoDamage sees the current
            // state.
            this.level.col.CheckBottom(self, gravity);
            int hitCount = 0;
            // Only two bullet types count: a Geddy bullet adds 1 hit, and an Alphonse shotgun
            // blast adds 10 but then locks out further blasts for 120 steps. Any other type, or a
            // blast during the lockout, deals nothing but still reaches the base handler.
            switch (bullet.GetBulletType)
            {
                case BulletType.GeddyBullet:
                    hitCount = 1;
                    break;
                case BulletType.AlphonseShotgunBlast:
                    if (alphonseHitCooldown <= 0)
                    {
                        hitCount = 10;
                        alphonseHitCooldown = 120;
                    }
                    break;
            }

            if ( hitCount > 0 )
            {
                // The bullet angle aims the debris and steam created in DoDamage.
                this.DoDamage( bullet.Angle.AsRad(), hitCount );
            }
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// Every call adds debris, raises hits and lowers the boss HP bar, whatever state the hat
        /// is in. Only the knock-off and flash part is gated.
        /// </summary>
        private void DoDamage( Rad angle, int damage )
        {
            this.level.effects.CreateMetalDebris(self.X, self.Y, self.Layer, 90, 1, 5, (float)angle, 3, 2, false);
            hits += damage;

            bossMovement.HPBar.DecreaseHp(damage);

            // This choice lasts only until the end of the next Update, which sets the collision
            // type from IsWorn instead.
            if (IsLoose)
            {
                bulletCollision = BulletCollisionType.Destroy;
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }

            // Knock-off or flash happens only while the hat is worn, loose, has collision[3] clear
            // and is not already flashing. hits still grows during a flash and can pass 45 there;
            // the next ungated hit then knocks the hat off. Example: at 40 hits, a shotgun blast
            // makes 50, which is at least 45, so the hat flies off and hits restarts from 0.
            if (IsWorn && IsLoose && !gravity.collision[3] && flashingDelay == 0)
            {
                if (hits >= 45)
                {
                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0.02f);
                    AudioManager.PlaySound("ComputerHatImpact", "impact");

                    // Setting IsWorn to false moves the hat behind everything and turns off the
                    // collider obstacle before the flight starts.
                    IsWorn = false;
                    KnockOffHead();

                    // The spin animation plays during the flight.
                    hatAnims.setAnimation(3, false);

                    hits = 0;
                }
                else
                {
                    flashingDelay = 7;
                    AudioManager.PlaySound("ComputerHatHit", "sndHit");
                    // Shotgun blasts, with damage above 1, give a 30-step flash, a 6-pixel shake
                    // and five steam puffs. Single hits keep the 7-step flash and give a 3-pixel
                    // shake and two puffs.
                    if (damage > 1)
                    {
                        flashingDelay = 30;
                        base.SetShakeAmount(6, 6, true);
                        CreateHitSteamEffect(
                            x: self.X, 
                            y: self.CenterY, 
                            angle: (float)angle, 
                            angleOffset: 180f,
                            amount: 5, 
                            posOffset: 8, 
                            layer: null, 
                            zOrder: 99999, 
                            animSpeed: -1f);
                    }
                    else
                    {
                        base.SetShakeAmount(3, 3, true);
                        CreateHitSteamEffect(
                            x: self.X, 
                            y: self.CenterY, 
                            angle: (float)angle, 
                            angleOffset: 180f,
                            amount: 2, 
                            posOffset: 8, 
                            layer: null, 
                            zOrder: 99999, 
                            animSpeed: -1f);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the hat from its current spot to a fixed landing point along a four-point path
        /// written as text commands for ScriptedMovement.
        /// </summary>
        private void KnockOffHead()
        {
            // Gravity is off so it does not pull against the scripted path. Update turns it back
            // on once the script is gone.
            this.gravity.active = false;
            int dst_x = 0;
            // The landing X depends on the boss's jump target. Middle and Right share the same
            // value, and any other value leaves 0.
            switch (bossMovement.JumpTarget)
            {
                case MiniBossDungeon2.RoomPosition.Middle: dst_x = 1399; break;
                case MiniBossDungeon2.RoomPosition.Left: dst_x = 1778; break;
                case MiniBossDungeon2.RoomPosition.Right: dst_x = 1399; break;
            }

            // This lerps between the start and end position so the arc is smoother
            int bez_center_x = self.X;
            int bez_target_x = dst_x;
            // Control points sit a quarter and three quarters of the way to the target, 50 pixels
            // above the start. Example: going from X 1000 to 1399, they are Floor(1099.75) = 1099
            // and Floor(1299.25) = 1299.
            int bez_start_x = Utility.Floor( Geometry.Lerp(bez_center_x, bez_target_x, 0.25f) );
            int bez_end_x = Utility.Floor( Geometry.Lerp(bez_center_x, bez_target_x, 0.75f) );
            int bez_y = self.Y - 50;

            Point start = new Point( self.X, self.Y );
            Point cont_start = new Point( bez_start_x, bez_y );
            Point cont_end = new Point( bez_end_x, bez_y );
            Point end = new Point( dst_x, 3447 );
            // The script sets the speed, lists the four points and then creates dust at the
            // landing point. Numbers are joined with ';', and the dust values 30 and 12 are passed
            // through as written.
            string[] dataArray = new string[]{
                "speed:4",
                string.Concat("qBezier:", start.X, ";", start.Y, ";", cont_start.X, ";", cont_start.Y, ";", cont_end.X, ";", cont_end.Y, ";", end.X, ";", end.Y),
                string.Concat("createDust:", end.X, ";", end.Y, ";30;12")
            };

            // The collider stops blocking during the flight. Update turns it back on when the hat
            // first touches the ground.
            this.sprCollider.ObstacleEnabled = false;
            ScriptedMovement scriptedMovement = new ScriptedMovement( this.level, this.self, dataArray );
            // Runs once and removes itself at the end. The free-state code in Update waits until
            // no ScriptedMovement is attached.
            scriptedMovement.RepeatTimes = 0;
            scriptedMovement.RemoveOnEnd = true;
            self.AddAnimator(scriptedMovement);
        }

        /// <summary>
        /// While the hat is in the ceiling, the value is forced to false. Worn puts the hat on the
        /// sprite layer with the highest zOrder; not worn puts it on the behind layer with the
        /// lowest zOrder and turns off the collider obstacle.
        /// </summary>
        public bool IsWorn
        {
            get { return worn; }
            set
            {
                if (PutInCeiling)
                {
                    value = false;
                }

                worn = value;
                if (worn)
                {
                    self.Layer = level.spriteLayer;
                    self.zOrder = int.MaxValue;
                }
                else
                {
                    self.Layer = level.layerDictionary["behind"];
                    self.zOrder = int.MinValue;

                    sprCollider.ObstacleEnabled = false;
                }
            }
        }

        /// <summary>
        /// This class sets it true on creation and false on destruction. It gates both the
        /// knock-off and the loose flashing.
        /// </summary>
        public bool IsLoose { get; set; }

        /// <summary>
        /// A real change of state stops the spin and turns off the collider obstacle. Setting the
        /// same value again only stores it.
        /// </summary>
        public bool Grabbed
        {
            get { return grabbed; }
            set
            {
                if (grabbed != value)
                {
                    spinning = false;

                    sprCollider.ObstacleEnabled = false;
                }
                grabbed = value;
            }
        }

        public int Health { get; set; }

        /// <summary>
        /// Whatever the value, it removes the hat from the enemy list if present, clears Grabbed
        /// and hides the sprite; only true turns the computer on. Kill relies on the false path for
        /// those side effects.
        /// </summary>
        public bool PutInCeiling
        {
            get { return inCeiling; }
            set
            {
                if (value)
                {
                    computer.TurnOn();
                }

                if (level.enemyList.ContainsKey(self.spriteID))
                {
                    level.enemyList.Remove(self.spriteID);
                }
                inCeiling = value;
                Grabbed = false;
                self.Alpha = 0;
            }
        }

        public bool Spinning
        {
            get { return spinning; }
        }

        public override void Update( Sprite parent )
        {
            // base.Update runs even when inactive; the rest runs only when active.
            base.Update( parent );
            if ( !active )
                return;

            timeBeforeFlash--;
            // While the hat lies loose, unheld and off the head, a 7-step flash starts every 40
            // steps.
            if (IsLoose && !Grabbed && !IsWorn && timeBeforeFlash <= 0)
            {
                flashingDelay = 7;
                timeBeforeFlash = 40;
            }

            // A killed hat falls with gravity and explodes on ground contact. The early return
            // skips the bullet-collision choice, all countdowns and the wornLastStep update.
            if( killed )
            {
                gravity.active = true;
                if( level.col.CheckBottom(self, gravity) )
                {
                    level.effects.CreateExplosionEffect(self.X, self.Y, level.spriteLayer);
                    self.destroy();
                }
                return;
            }
            else if( IsWorn && !spinning )
            {
                // The worn hat snaps to the boss each step, then LockToBossAnimation adds pixel
                // offsets. Alpha is reset to 1 here, so animations that hide the hat hide it only
                // for the steps they play.
                self.SendToFront = true;
                gravity.active = false;
                self.Alpha = 1.0f;
                self.flipped = bossMovement.Boss.flipped;
                self.Y = bossMovement.Boss.Y + YOffset;
                self.X = bossMovement.Boss.X;

                //Shaking
                if (!Shaking)
                {
                    // The boss's offsets are copied only when the hat is not shaking itself, so
                    // its own hit shake is not overwritten.
                    self.offsetX = bossMovement.Boss.offsetX;
                    self.offsetY = bossMovement.Boss.offsetY;
                }

                //Lock to animation
                LockToBossAnimation();

                // Fires on the first worn step after a step not worn, including the very first
                // active Update, since wornLastStep starts false. It creates a muzzle sprite at a
                // random angle that fades after a 5-step delay.
                if (!wornLastStep)
                {
                    TextureSprite fx = TextureSprite.CreateSprite(level, "Effects\\muzzle_30x101",
                        30, 101, self.X, self.Y, null);
                    fx.setOriginMiddle();
                    fx.angle = Utility.Randomize(Geometry.Rad(360));
                    
                    fx.AddAnimator(new FadeOutAndDestroy(level, fx, 1f, 0, false){delaySteps = 5});
                }
            }
            else if (Grabbed)
            {
                // A held hat follows the boss's hand and shows the idle pose.
                self.X = bossMovement.Hand.X;
                self.Y = bossMovement.Hand.Y;
                hatAnims.setAnimation(0, false, 0);
            }
            else if (PutInCeiling)
            {
                if (PutInCeiling)
                {
                    // In the ceiling, the hat stays at the boss body position, and hub animation 1
                    // is advanced to 2.
                    self.X = bossMovement.self.X;
                    self.Y = bossMovement.self.Y;

                    if (bossMovement.HubAnims.CurrentAnimation == 1)
                    {
                        bossMovement.HubAnims.setAnimation(2, false, 0);
                    }
                }
            }
            else
            {
                self.SendToFront = false;
                bool normal = true; 
                // normal is false while any ScriptedMovement is attached, such as the knock-off
                // flight.
                foreach( SpriteAnimator sa in self.SpriteAnimators )
                {
                    normal &= !(sa is ScriptedMovement);
                }

                // Losing ground contact rearms the land effect.
                if (!gravity.collision[3])
                {
                    landed = false;
                }

                if (normal)
                {
                    if (!spinning)
                    {
                        gravity.active = true;
                        // CheckBottom updates collision[3] before it is read below.
                        level.col.CheckBottom(self, gravity);
                        if (gravity.collision[3])
                        {
                            // On the first grounded step after a flight, gravity stops, the
                            // collider becomes an obstacle, and the hero is pushed sideways out of
                            // its rectangle so they are not left inside the new obstacle.
                            if (sprCollider.ObstacleEnabled == false)
                            {
                                gravity.active = false;
                                sprCollider.ObstacleEnabled = true;
                                level.col.ShiftAwayFromRectangle(sprCollider.ObstacleCollisionList[0].WithOffset(self.Pos), Shift.Horizontal,
                                                                 level.hero);
                            }

                            if (!landed)
                            {
                                landed = true;
                                hatAnims.setAnimation(6);
                                AudioManager.PlaySound("hatLand", "sndHit");
                            }

                            // No new press is accepted while the pressed or boom animation is
                            // still playing.
                            if (hatAnims.AnimationPlaying != "pressed" && hatAnims.AnimationPlaying != "boom" )
                            {
                                // The press check uses the collision box grown by 8. The hero is
                                // checked first, and gunners only when the hero is not touching.
                                Rectangle inflatedRect = self.collisionRect.WithInflate( 8, 8 );
                                if (level.hero.CollidesWith(inflatedRect))
                                {
                                    // The hero is centred on the hat, set on top, stopped and
                                    // shaken. spinning starts, and dustDelay is set to 60
                                    // alongside a timed Flame sound given the same 60.
                                    level.hero.X = parent.X;
                                    level.hero.PlaceOnTopOf(parent.collisionRect);
                                    level.heroMove.horizontalSpeed = 0;
                                    base.SetShakeAmount(0, 3, true);
                                    level.heroMove.SetShake(0, 3);
                                    spinning = true;

                                    hatAnims.setAnimation("pressed", false, 0);
                                    AudioManager.PlaySoundPitched("ChestHiddenOpen", "click", 0.5f, 0, true);
                                    AudioManager.SetTimedSound("ComputerHatSpun", "Flame", 60);
                                    dustDelay = 60;
                                    StartEvent("Dungeon2Lava/hatAttacked");

                                    // Tells the boss its hat was attacked.
                                    bossMovement.HatAttacked();
                                    sprOnTop = level.hero;
                                }
                                else
                                {
                                    // Each gunner touching the box is placed on top the same way;
                                    // the last one found is kept in sprOnTop.
                                    foreach (Sprite spr in level.gunnerList)
                                    {
                                        if (spr.Intersects(inflatedRect))
                                        {
                                            spr.X = parent.X;
                                            spr.PlaceOnTopOf(parent.collisionRect);
                                            base.SetShakeAmount(0, 3, true);
                                            var shaker = spr.TryGetAnimator<ShakerMovement>();
                                            if (shaker != null)
                                            {
                                                shaker.Value.SetShake(0, 3);
                                            }

                                            spinning = true;

                                            hatAnims.setAnimation("pressed", false, 0);
                                            AudioManager.PlaySoundPitched("ChestHiddenOpen", "click", 0.5f, 0, true);
                                            AudioManager.SetTimedSound("ComputerHatSpun", "Flame", 60);
                                            dustDelay = 60;
                                            StartEvent("Dungeon2Lava/hatAttacked");

                                            bossMovement.HatAttacked();
                                            this.sprOnTop = spr as TextureSprite;
                                        }
                                    }
                                }
                            }
                        }
                        // The collider follows the hat only in this branch, so it stays where it
                        // is while the hat spins.
                        sprCollider.X = self.X;
                        sprCollider.Y = self.Y;
                    }
                    else
                    {
                        // While spinning and showing pressed, the boom animation starts with
                        // shake, sounds and hit lines once the presser no longer touches the grown
                        // box. A null sprOnTop never triggers it.
                        Rectangle inflatedRect = self.collisionRect.WithInflate( 8, 8 );
                        if (hatAnims.AnimationPlaying == "pressed")
                        {
                            if (this.sprOnTop != null && !this.sprOnTop.CollidesWith(inflatedRect))
                            {
                                base.SetShakeAmount(0, 3, true);
                                AudioManager.PlaySound("StepOffHat", "crush2");
                                AudioManager.PlaySoundPitched("HarLaser", "sndLaser01", 0.75f, 0, true);
                                hatAnims.setAnimation("boom", false, 0);
                                level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
                            }
                        }
                    }
                }

                if (hatAnims.AnimationPlaying == "boom")
                {
                    // A spark sound plays on frames 3 and 7 of boom.
                    if (hatAnims.ChangedFrameTo(3) || hatAnims.ChangedFrameTo(7))
                    {
                        AudioManager.PlayRandomSound("HatSpark", -16, "spark1", "spark3", "spark5");
                    }
                }
            }

            // Worn hats destroy bullets; hats off the head reflect them. This runs every active
            // step and replaces the choice DoDamage made.
            if ( !IsWorn )
            {
                bulletCollision = BulletCollisionType.Reflect;
            }
            else
            {
                bulletCollision = BulletCollisionType.Destroy;
            }

            // A flashingDelay of 7 gives seven steps with the effect on; the effect goes off on
            // the first step that finds the counter at zero.
            if (flashingDelay != 0)
            {
                self.SpriteRenderer.SetUseEffect( true );
                flashingDelay--;
            }
            else
            {
                self.SpriteRenderer.SetUseEffect( false );
            }

            if (alphonseHitCooldown > 0)
            {
                alphonseHitCooldown--;
            }

            if (damageCooldown > 0)
                damageCooldown--;

            // Press resolution: when the 60-step countdown reaches zero, the spin ends and one
            // Health point is lost. Starting from 2, the first press leaves 1 and the hat can be
            // pressed again; the second reaches 0 and destroys it.
            if (dustDelay > 0)
            {
                dustDelay--;
                if (dustDelay == 0)
                {
                    this.spinning = false;
                    var layer = level.layerDictionary["foreground"];

                    this.Health--;
                    level.effects.CreateMetalDebris( self.X, self.Y, self.Layer, (float)Rad.TwoPi, 5, 5, 0, 3, 2, true);

                    if (Health <= 0)
                    {
                        AudioManager.PlaySound("HatDestroy1", "sndPillarBreak");
                        AudioManager.PlaySound("HatDestroy2", "chaintimer01");
                        level.effects.CreateSmallColorfulExplosion(self.Pos + Geometry.ToVector(Utility.Randomize(8), Geometry.Rad(Utility.Randomize(360))),
                                                                         self.Layer);
                        sprCollider.ObstacleEnabled = false;
                        level.effects.CreateMetalDebris( self.X, self.Y, self.Layer, (float)Rad.TwoPi, 10, 20, 0, 3, 2, true);
                        // Destruction hands the fight on. The boss enters its second stage,
                        // PutInCeiling = true turns the computer on and removes the hat from the
                        // enemy list, and the HP bar is reset to 20 before both sprites are
                        // destroyed.
                        bossMovement.SecondStage = true;
                        PutInCeiling = true;
                        IsLoose = false;
                        bossMovement.HPBar.SetMaxHealth( 20, 20 );
                        sprCollider.destroy();
                        self.destroy();
                    }
                }
            }

            // Remembered for the next step's muzzle-effect check.
            wornLastStep = IsWorn;
        }

        /// <summary>
        /// Stops the fall force and marks the hat killed, so Update lets it drop and explode. The
        /// PutInCeiling call hides it, and Alpha is restored only when ScreenFade reads 255.
        /// </summary>
        public void Kill()
        {
            gravity.force = 0;
            killed = true;
            PutInCeiling = false;
            int screenFade = level.MainGameFrame.ScreenFade;
            if( screenFade == 255 )
            {
                self.Alpha = 1.0f;
            }
        }

        /// <summary>
        /// Adjusts the hat from the boss-relative position set just before, by the boss's current
        /// animation and frame. Flip-dependent X shifts mirror each other, for example 4 left when
        /// not flipped and 4 right when flipped. Example: animation 3, frame 1 adds 17 and then 3,
        /// placing the hat at boss Y - 170 + 20 = boss Y - 150.
        /// </summary>
        private void LockToBossAnimation()
        {
            int animation = bossMovement.BossAnims.CurrentAnimation;
            switch( animation )
            {
                case 0:
                {
                    hatAnims.setAnimation(0, false, 0);
                    self.Y += 3;
                }
                break;
                case 1:
                {
                    if (bossMovement.Boss.flipped == SpriteEffects.None)
                    {
                        self.X -= 4;
                    }
                    else
                    {
                        self.X += 4;
                    }
                    if (bossMovement.BossAnims.CurrentFrame == 0)
                    {
                        self.Y -= 1;
                    }
                }
                break;
                case 2:
                {
                    if (bossMovement.Boss.flipped == SpriteEffects.None)
                    {
                        self.X -= 4;
                    }
                    else
                    {
                        self.X += 4;
                    }
                }
                break;
                case 3:
                {
                    switch (bossMovement.BossAnims.CurrentFrame)
                    {
                        case 0:
                            self.Y += 14;
                            break;
                        case 1:
                            self.Y += 17;
                            break;
                        case 2:
                            self.Y += 16;
                            break;
                        case 3:
                            self.Y -= 12;
                            break;
                        case 4:
                            self.Y -= 3;
                            break;
                    }
                    self.Y += 3;
                }
                break;
                // Animation 4, like any animation without a case, hides the hat for that step.
                case 4:
                {
                    self.Alpha = 0;
                }
                break;
                case 5:
                {
                    // The leaning animations also switch the hat's own lean pose (1 here, 2 for
                    // animation 8) and move it 23 or 53 pixels with the facing, plus one more
                    // pixel on frame 1.
                    hatAnims.setAnimation(1, false, 0);
                    if (bossMovement.Boss.flipped == SpriteEffects.None)
                    {
                        self.X += 23;
                    }
                    else
                    {
                        self.X -= 23;
                    }

                    self.Y += 4;

                    if (bossMovement.BossAnims.CurrentFrame == 1)
                    {
                        if (bossMovement.Boss.flipped == SpriteEffects.None)
                        {
                            self.X += 1;
                        }
                        else
                        {
                            self.X -= 1;
                        }

                        self.Y += 1;
                    }
                }
                break;
                case 6:
                {
                    switch (bossMovement.BossAnims.CurrentFrame)
                    {
                        case 1:
                            self.Y += 14;
                            break;
                        case 2:
                            self.Y += 17;
                            break;
                        case 3:
                            self.Y += 16;
                            break;
                        case 4:
                            self.Y -= 12;
                            break;
                        case 5:
                            self.Y -= 3;
                            break;
                    }
                }
                break;
                case 8:
                {
                    hatAnims.setAnimation(2, false, 0);
                    if (bossMovement.Boss.flipped == SpriteEffects.None)
                    {
                        self.X -= 53;
                    }
                    else
                    {
                        self.X += 53;
                    }

                    self.Y += 9;

                    if (bossMovement.BossAnims.CurrentFrame == 1)
                    {
                        if (bossMovement.Boss.flipped == SpriteEffects.None)
                        {
                            self.X -= 1;
                        }
                        else
                        {
                            self.X += 1;
                        }

                        self.Y += 1;
                    }
                }
                break;
                // Animations 22 to 24 carry the hat down to 93 pixels lower across their frames
                // and back up again. Frames without a case add no extra offset.
                case 22:
                {
                    self.X -= 2;
                    switch (bossMovement.BossAnims.CurrentFrame)
                    {
                        case 2:
                            self.Y += 14;
                            break;
                        case 3:
                            self.Y += 60;
                            break;
                        case 4:
                            self.Y += 88;
                            break;
                        case 5:
                        case 6:
                        case 7:
                            self.Y += 93;
                            break;
                    }
                    self.X += 2;
                    self.Y += 4;
                }
                break;
                case 23:
                {
                    self.X -= 2;
                    self.Y += 93;
                    self.X += 2;
                    self.Y += 4;
                }
                break;
                case 24:
                {
                    self.X -= 2;
                    self.Y += 93;
                    switch (bossMovement.BossAnims.CurrentFrame)
                    {
                        case 4:
                            self.Y -= 2;
                            break;
                        case 5:
                            self.Y -= 24;
                            break;
                        case 6:
                            self.Y -= 50;
                            break;
                        case 7:
                            self.Y -= 80;
                            break;
                    }
                    self.X += 2;
                    self.Y += 4;
                }
                break;
                case 25:
                {
                    self.X -= 2;
                    switch (bossMovement.BossAnims.CurrentFrame)
                    {
                        case 0:
                            self.Y -= 15;
                            break;
                        case 1:
                            self.Y -= 3;
                            break;
                    }
                    self.X += 2;
                    self.Y += 4;
                }
                break;
                default:
                {
                    self.Alpha = 0;
                }
                break;
            }
        }
    }
}
