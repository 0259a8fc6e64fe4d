/*
 * Provides the shared penguin sprite setup and several penguin behaviours built on it.
 * PenguinMovement defines the animation set, collision box, gravity and shaker, and keeps a float
 * x that Update advances by hspeed and copies into the sprite. PenguinRoll and PenguinRollFree set
 * hspeed toward a targetX and stop once it is reached or passed. PenguinRollFree adds jumps,
 * knockbacks, landings, coin throws and a floating item. PenguinHat is a separate sprite with its
 * own three animations and shaker.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.NPCMovements {
    public class PenguinMovement : SpriteAnimator {

        protected Gravity grav;
        /// <summary>
        /// x holds the exact horizontal position and hspeed the change per frame. self.X is only
        /// the truncated copy, so moving the sprite without updating x is undone on the next
        /// Update. SetPos and LoadAdditionalContent keep the two in step.
        /// </summary>
        protected float x, hspeed;
        protected ShakerMovement shakeMove;

        public PenguinMovement(Level level, TextureSprite self) : base (level, self) {
            x = self.X;
            // 25 animation slots are created; the advanced animations below use explicit slots 15
            // to 24, the last one available.
            self.CreateAnimations(level, 25);
            self.DefineAnimation(9, "idle", -1, 0, 0.12f, -1);
            self.DefineAnimation(8, "talk", -1, 0, 0.12f, -1);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "shock");
            self.DefineAnimation(9, -1, 0, 0.12f, -1, "shockTalk");
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "shiver");
            self.DefineAnimation(4, -1, 0, 0.08f, -1, "roll");
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "rollStop");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "joy");
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "joyStop");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "angry");
            self.DefineAnimation(4, -1, 0, 0.12f, -1, "angryTalk");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "angryStop");
            self.DefineAnimation(4, -1, 0, 0.12f, -1, "fallenTalk");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "rollToSit");
            self.DefineAnimation(4, -1, 0, 0.12f, -1, "sitTalk");
            self.DefineAnimation(4, -1, 0, 0.12f, -1, "fallenTalkSoot");

            self.Animator.AddNamedFreezeFrame("fallen", 12, 0);
            self.Animator.AddNamedFreezeFrame("sit", 14, 0);
            self.Animator.AddAdvancedAnimation("bah", 15, 0, 0, 0.12f, 0, 1, new int[] { 3, 4, 5, 6 });
            self.Animator.AddAdvancedAnimation("oh", 16, 0, 0, 0.12f, -1, 14, new int[] { 1, 3 });
            self.Animator.AddAdvancedAnimation("sitSingleLine", 17, 0, 0, 0.12f, -1, 14, new int[] { 2, 1, 3, 1, 0 });
            self.Animator.AddAdvancedAnimation("talkSingleLine", 18, 0, 0, 0.1f, 0, 1, new int[] { 7, 5, 3, 3, 6, 7, 2, 1, 3 });
            self.Animator.AddAdvancedAnimation("sitTheCannon", 19, 0, 0, 0.12f, -1, 14, new int[] { 1, 2, 1, 1, 2, 1, 3, 1, 0 });
            self.Animator.AddAdvancedAnimation("fallenSingleLine", 20, 0, 0, 0.12f, -1, 12, new int[] { 2, 1, 0 });
            self.Animator.AddAdvancedAnimation("land", 21, 0, 0, 0.12f, 0, 6, new int[] { 1, 2, 3 });
            self.Animator.AddAdvancedAnimation("angrySingle", 22, 0, 0, 0.12f, -1, 10, new int[] { 1, 2, 2, 3 });
            self.Animator.AddAdvancedAnimation("ah", 23, -1, 0, 0.08f, -1, 3, new int[] { 1, 4 });
            self.Animator.AddAdvancedAnimation("angryTalkFast", 24, -1, 0, 0.08f, -1, 10, new int[] { 2, 3, 2, 1 });

            self.SetCollisionDefinition(-10, -30, 20, 20);

            // Subclasses reach this gravity movement through grav; jumps and knockbacks later
            // change its pull and fall-speed values.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            grav.ShadowRender = level.shadowRender;
            grav.AddTo(self);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }

        public override void LoadAdditionalContent() {
            x = self.X;
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Use this instead of self.SetPosition alone, whose result would be overwritten from the
        /// old x on the next Update.
        /// </summary>
        public void SetPos(int xP, int yP) {
            self.SetPosition(xP, yP);
            x = xP;
        }

        /// <summary>
        /// Example: x 100.5 with hspeed 6 becomes 106.5 and the sprite is placed at 106. Subclasses
        /// run their target checks before calling this, so those checks see the position from the
        /// previous frame.
        /// </summary>
        public override void Update(Sprite parent) {
            x += hspeed;
            self.X = (int)x;
            base.Update(parent);
        }

        /// <summary>
        /// Plays the startled reaction: sounds, the shock animation, hit lines, a camera shake and
        /// a surprise effect sprite that animates and then fades and destroys itself. The effect
        /// sits 15 px left of self.X, or 15 px right when the penguin is flipped.
        /// </summary>
        public void Shock() {
            AudioManager.PlaySound("PenguinRollShock","spot");
            AudioManager.PlaySound("PenguinRollShock2","click",3);
            self.Animator.setAnimation("shock");
            level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
            TextureSprite sprite = TextureSprite.CreateSprite(level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, 
                                                              self.X - 15, self.Y - 55, 
                                                              self.Layer);
            if (self.IsFlipped) {
                sprite.X = self.X + 15;
            }
            sprite.AddAnimator(new LightweightAnimator(level, sprite, 5, 0.1f));
            sprite.AddAnimator(new FadeOutAndDestroy(level, sprite, 0.05f, 30));
            sprite.IsFlipped = true;
            sprite.setOriginMiddle();
            level.cam.SetWildShake(8, 0.5f, 3);
        }

    }

    public class PenguinRoll : PenguinMovement {

        int targetX;

        public PenguinRoll(Level level, TextureSprite self) : base(level, self) {
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Stops once x reaches or passes targetX in the direction of travel. Example: x 100,
        /// target 110, speed 6: after frames at 106 and 112, the next check sees 112 &gt;= 110 and
        /// StopRoll snaps x back to 110.
        /// </summary>
        public override void Update(Sprite parent) {

            if (hspeed > 0 && x >= targetX) {
                StopRoll();
            }

            if (hspeed < 0 && x <= targetX) {
                StopRoll();
            }

            if (self.Animator.IsFinished) {
                if (self.Animator.AnimationPlaying == "rollStop") {
                    self.Animator.setAnimation("idle");
                }
            }

            base.Update(parent);

        }

        /// <summary>
        /// Snapping x to targetX removes the overshoot. A sprite with spriteID PenguinRoll that
        /// stops beyond X 1936 shivers instead of playing rollStop. Shake and sound play only when
        /// the penguin is in view.
        /// </summary>
        public void StopRoll() {
            x = targetX;
            hspeed = 0;
            if (self.spriteID == "PenguinRoll" && self.X > 1936) {
                self.Animator.setAnimation("shiver");
            } else {
              self.Animator.setAnimation("rollStop", true);
            }
            if (self.IsInsideView(level)) {
                shakeMove.SetShake(3, 0);
              AudioManager.PlaySound("PenguinRollStopRoll","jumpHard");
            }
            // Flipped means facing right, the same as in RollAway, where rightward travel sets
            // IsFlipped.
            self.IsFlipped = (self.X < level.hero.X);
        }

        /// <summary>
        /// The speed is always 6 toward the target. A target equal to x takes the leftward branch
        /// and is stopped on the next Update, because x &lt;= targetX already holds.
        /// </summary>
        public void RollAway(int tX){
            targetX = tX;
            if (targetX > x) {
                hspeed = 6;
                self.IsFlipped = true;
            } else {
                hspeed = -6;
                self.IsFlipped = false;
            }
            AudioManager.PlaySound("PenguinRollRollAway","sndHit");
            AudioManager.PlaySound("PenguinRollRollAway2","sndHeavyFlap01");
            self.Animator.setAnimation("roll");
            // The dust spawns 8 px below the bottom centre of the collision box, with the highest
            // zOrder value, flipped opposite to the penguin.
            TextureSprite dust = TextureSprite.CreateSprite(level, "Effects\\spreadDust_58x52_strip17", 58, 52, self.collisionRect.Center.X, self.collisionRect.Bottom + 8, self.Layer);
            dust.AddAnimator(new LightweightAnimator(level, dust, 17, 0.08f));
            dust.AddAnimator(new FadeOutAndDestroy(level, dust, 0.025f, 35));
            dust.zOrder = int.MaxValue;
            dust.setOriginBottom();
            dust.IsFlipped = !self.IsFlipped;
        }

    }

    /// <summary>
    /// Free-moving penguin. Update drives its rolls, knockbacks, landings and coin spawning from
    /// flags and counters that its public methods set.
    /// </summary>
    public class PenguinRollFree : PenguinMovement, ICoinSpawner {

        ItemGainedMovement itemMove;
        /// <summary>
        /// targetX is where the current roll ends; joyLandDelay counts frames before joy turns into
        /// joyStop.
        /// </summary>
        int targetX, joyLandDelay;
        bool isJumpingWithSpeed;
        bool isKnockedAway;
        /// <summary>
        /// Coins still waiting to be spawned by Update; ThrowCoins sets them.
        /// </summary>
        int copper, silver, blue, targetAmount;
        public int NumCopper { get; private set; }
        public int NumSilver { get; private set; }
        public int NumBlue { get; private set; }
        public string FlagId { get; private set; }
        /// <summary>
        /// When false, StopRoll keeps the current facing instead of turning toward the hero.
        /// </summary>
        public bool faceHeroAfterRoll = true;

        /// <summary>
        /// Animation and frame played on landing from a speed jump. A landY of -1 means landing on
        /// ground collision; any other value means landing when Y reaches it.
        /// </summary>
        protected string landingAnimation = "joy";
        protected int landingFrame = 2;
        protected int landY = -1;

        public PenguinRollFree(Level level, TextureSprite self) : base(level, self) {
        }

        public override void Update(Sprite parent) {

            // All pending coins are spawned on the single frame where joy changes to frame 3, 48
            // px above the penguin, with this passed as the spawner.
            if (blue > 0 || silver > 0 || copper > 0) {
                if (self.Animator.AnimationPlaying == "joy" && self.Animator.ChangedFrameTo(3)) {
                    while (blue > 0) {
                        --blue;
                      level.CoinMaker.PlaceBlueCoin(this, self.X, self.Y - 48, self.Layer);
                    }
                    while (silver > 0) {
                        --silver;
                      level.CoinMaker.PlaceSilverCoin(this, self.X, self.Y - 48, self.Layer);
                    }
                    while (copper > 0) {
                        --copper;
                      level.CoinMaker.PlaceCopperCoin(this, self.X, self.Y - 48, self.Layer);
                    }
                }
            }

            if (hspeed > 0 && x >= targetX) {
                StopRoll();
            }

            if (hspeed < 0 && x <= targetX) {
                StopRoll();
            }

            // A knockback rolls toward int.MaxValue or int.MinValue, so the target checks never
            // stop it. It ends here on ground contact: hspeed is zeroed and targetX is set to the
            // current x.
            if (isKnockedAway && grav.BottomCollision) {
                hspeed = 0;
                targetX = (int)x;
                isKnockedAway = false;
                if (self.IsInsideView(level)) {
                    shakeMove.SetShake(0, 3);
                  AudioManager.PlaySound("PenguinLandHard","jumpHard");
                    level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                }
            }

            // With landY set, the landing happens on the first frame that is falling (grav.force >
            // 0) and at or below landY. Y is then snapped to landY and gravity switched off, so a
            // later jump has to switch it on again. Otherwise the landing waits for ground
            // collision.
            if (isJumpingWithSpeed) {
                if (landY != -1) {
                    if (self.Y >= landY && grav.force > 0) {
                        self.Y = landY;
                        grav.active = false;
                        grav.force = 0;
                        hspeed = 0;
                        targetX = (int)x;
                        isJumpingWithSpeed = false;
                        self.Animator.setAnimation(landingAnimation, true, landingFrame);
                        if (landingAnimation == "joy") {
                            joyLandDelay = 60;
                        }
                        if (self.IsInsideView(level)) {
                            shakeMove.SetShake(0, 3);
                          AudioManager.PlaySound("PenguinLandHard","jumpHard");
                            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        }
                    }
                } else {
                    if (grav.BottomCollision) {
                        hspeed = 0;
                        targetX = (int)x;
                        isJumpingWithSpeed = false;
                        self.Animator.setAnimation(landingAnimation, true, landingFrame);
                        if (landingAnimation == "joy") {
                            joyLandDelay = 60;
                        }
                        if (self.IsInsideView(level)) {
                            shakeMove.SetShake(0, 3);
                          AudioManager.PlaySound("PenguinLandHard","jumpHard");
                            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        }
                    }
                }
            }

            // Sixty frames of joy after a landing, then joyStop, then idle once that finishes.
            if (joyLandDelay > 0) {
                --joyLandDelay;
                if (joyLandDelay <= 0) {
                    self.Animator.setAnimation("joyStop");
                }
            }

            if (self.Animator.AnimationPlaying == "joyStop" && self.Animator.IsFinished) {
                self.Animator.setAnimation("idle");
            }

            if (self.Animator.IsFinished) {
                if (self.Animator.AnimationPlaying == "rollStop") {
                    self.Animator.setAnimation("idle");
                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// Builds a 32 by 32 pickup icon whose source rectangle comes from the item definition's
        /// offsets. The icon starts hidden and is handed to an ItemGainedMovement with a vertical
        /// offset of 16, which shows it.
        /// </summary>
        public void ShowItem(string itemName){
            TextureSprite item = TextureSprite.CreateSprite(level,"sprItemPickups",32,32,self.X+4,self.Y-74,level.spriteLayer);
            item.setOriginMiddle();
            item.SetCollisionDefinition(-8,-8,8,8);
            int offX = level.ItemDefinitions[itemName].xOffset;
            int offY = level.ItemDefinitions[itemName].yOffset;
            item.SetSourceRect(offX,offY,32,32);
            itemMove = new ItemGainedMovement(level,item,self);
            item.AddAnimator(itemMove);
            item.Visible = false;
            itemMove.SetOffsetX(0);
            itemMove.SetOffsetY(16);
            itemMove.Show();
        }

        /// <summary>
        /// Acts on the item from the last ShowItem call, so ShowItem has to run first.
        /// </summary>
        public void DestroyItem() {
            itemMove.Destroy();
        }

        /// <summary>
        /// spd only picks the direction, because Roll then sets hspeed to 6 or -6. A spd of 0 takes
        /// the else branches and rolls left. The extreme target keeps the roll going until the
        /// ground check in Update ends it.
        /// </summary>
        public void KnockAway(float spd, float g) {
            hspeed = spd;
            if (hspeed > 0) {
                self.IsFlipped = true;
            } else {
                self.IsFlipped = false;
            }
            if (hspeed > 0) {
                Roll(int.MaxValue);
            } else {
                Roll(int.MinValue);
            }
            grav.force = -g;
            AudioManager.PlaySound("PenguinJump","sndHit");
            grav.MaxPull = grav.PullDelay = 0.5f;
            grav.MaxFallSpeed = 16f;
            isKnockedAway = true;
        }

        /// <summary>
        /// Works like PenguinRoll.StopRoll but without the shiver case, and turns toward the hero
        /// only when faceHeroAfterRoll is set.
        /// </summary>
        public void StopRoll() {
            x = targetX;
            hspeed = 0;
            self.Animator.setAnimation("rollStop", true);
            if (self.IsInsideView(level)) {
                shakeMove.SetShake(3, 0);
              AudioManager.PlaySound("PenguinRollStopRoll","jumpHard");
            }
            if (faceHeroAfterRoll) {
                self.IsFlipped = (self.X < level.hero.X);
            }
        }

        /// <summary>
        /// Switches gravity on because a landY landing turns it off; g is negated into the force,
        /// and the pull and fall-speed limits are set to the jump values.
        /// </summary>
        public void Jump(float g) {
            grav.active = true;
            grav.force = -g;
            AudioManager.PlaySound("PenguinJump","sndHit");
            grav.MaxPull = grav.PullDelay = 0.5f;
            grav.MaxFallSpeed = 16f;
        }

        public void SetLandingAnimation(string a, int f){
            landingAnimation = a;
            landingFrame = f;
        }

        /// <summary>
        /// Stops horizontal motion and sets targetX to the current sprite X.
        /// </summary>
        public void Fall() {
            self.Animator.setAnimation("fallen");
            level.cam.SetWildShake(12, 0.5f, 3);
            AudioManager.PlaySound("PenguinFall","sndHit");
            shakeMove.SetShake(0, 3);
            hspeed = 0;
            targetX = self.X;
        }

        /// <summary>
        /// Same rule as PenguinRoll.RollAway: a fixed speed of 6 toward tX, with dust spawned
        /// behind the penguin.
        /// </summary>
        public void Roll(int tX){
            targetX = tX;
            if (targetX > x) {
                hspeed = 6;
                self.IsFlipped = true;
            } else {
                hspeed = -6;
                self.IsFlipped = false;
            }
            AudioManager.PlaySound("PenguinRollRollAway","sndHit");
            AudioManager.PlaySound("PenguinRollRollAway2","sndHeavyFlap01");
            self.Animator.setAnimation("roll");
            TextureSprite dust = TextureSprite.CreateSprite(level, "Effects\\spreadDust_58x52_strip17", 58, 52, 
                                                            self.collisionRect.Center.X, self.collisionRect.Bottom + 8, 
                                                            self.Layer);
            dust.AddAnimator(new LightweightAnimator(level, dust, 17, 0.08f));
            dust.AddAnimator(new FadeOutAndDestroy(level, dust, 0.025f, 35));
            dust.zOrder = int.MaxValue;
            dust.setOriginBottom();
            dust.IsFlipped = !self.IsFlipped;
        }

        /// <summary>
        /// Keeps the direction Roll chose and replaces its speed with spd. Example: tx left of x
        /// with spd 10 gives hspeed -10.
        /// </summary>
        public void RollWithSpeed(int tx, int spd){
            Roll(tx);
            if (hspeed > 0) {
                hspeed = spd;  
            } else {
                hspeed = -spd;
            }
        }

        /// <summary>
        /// Unlike JumpWithSpeed, this writes hspeed again after Roll and Jump, so spd becomes the
        /// real horizontal speed. In JumpWithSpeed, Roll leaves the speed at 6 or -6 and spd only
        /// picks the direction.
        /// </summary>
        public void JumpWithActualSpeed(float spd, float g){
            isJumpingWithSpeed = true;
            hspeed = spd;
            if (hspeed > 0) {
                Roll(int.MaxValue);
            } else {
                Roll(int.MinValue);
            }
            Jump(g);
            hspeed = spd;
        }

        public void JumpWithSpeed(float spd, float g){
            isJumpingWithSpeed = true;
            hspeed = spd;
            if (hspeed > 0) {
                Roll(int.MaxValue);
            } else {
                Roll(int.MinValue);
            }
            Jump(g);
        }

        /// <summary>
        /// Coins are not spawned here; Update spawns them when the joy animation started here
        /// reaches frame 3.
        /// </summary>
        public void ThrowCoins(int c, int s, int b) {
            self.Animator.setAnimation("joy",true);
            copper = c;
            silver = s;
            blue = b;
        }

    }

    /// <summary>
    /// Separate hat sprite with its origin at the bottom and an X origin of 48, a shaker of its own
    /// and three animation slots; Update only forwards to the base animator.
    /// </summary>
    public class PenguinHat : SpriteAnimator {

        ShakerMovement shakeMove;

        public PenguinHat(Level level, TextureSprite self) : base(level, self) {
            self.setOriginBottom();
            self.SetOriginX(48);
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            self.CreateAnimations(level, 3);
            self.DefineAnimation(1, 0, 0, 0, -1);
            self.DefineAnimation(5, 0, 0, 0, -1);
            self.DefineAnimation(8, 0, 0, 0, -1);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
        }

    }

}
