/*
 * Ground enemy that patrols inside its defined rectangles and watches a box ahead of it for the
 * hero. On spotting the hero it plays a sequence that moves it 200 pixels past the hero on the far
 * side, then charges at decelerating speed, pauses, and either resumes roaming or walks back into
 * its area. Assigning State stores the state and also starts that state's animation and facing,
 * and Update dispatches on State each frame. A separate dust sprite carries the gravity and the
 * body copies its Y. A charge-effect sprite trails the body during a charge. Death waits for the
 * hit flash and the shake to end before dropping an item and destroying all three sprites.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Taurbore : BaseEnemyMovement
    {
        /// <summary>
        /// A charge starts at MaxChargeSpeed and loses Decel per frame until it is held at
        /// MinChargeSpeed.
        /// </summary>
        const float MaxChargeSpeed = 8f;
        const float MinChargeSpeed = 4f;
        const float Decel = 0.1f;

        enum Action
        {
            Roaming,
            SpottedHero,
            Teleporting,
            Charging,
            ReturnToArea,
            None
        }
        Action state;
        private readonly TextureSpriteAnimator anim;
        private readonly TextureSprite chargeEffect;
        private readonly TextureSprite dust;
        private readonly Gravity dustGrav;
        /// <summary>
        /// Direction for walking and charging; it also decides which side the hero check box
        /// extends to.
        /// </summary>
        private bool goingLeft;
        private Rectangle checkRect;
        /// <summary>
        /// Frame countdown for the charge phases; reset to 40 on entering Charging and again
        /// between phases.
        /// </summary>
        private int timer;
        private float currentSpeed;
        /// <summary>
        /// Sub-pixel X accumulated during a charge; self.X is set to its floor.
        /// </summary>
        private float x;
        private int flashingDelay;

        public Taurbore(Level level, TextureSprite self) : base(level, self)
        {
            // Seven animations, referred to below only by index: 0 while roaming and as the
            // post-charge stop, 1 on turning and for ReturnToArea, 2 on spotting, 3 to 5 during
            // teleporting, and 5 and 6 in Charge.
            self.CreateAnimations(level, 7);
            self.DefineAnimation(14, -1, 0, 0.12f, -1);
            self.DefineAnimation(6, 0, 0, 0.12f, 0);
            self.DefineAnimation(7, 0, 0, 0.09f, 3);
            self.DefineAnimation(14, 0, 0, 0.06f, 4);
            self.DefineAnimation(10, 0, 0, 0.06f, 5);
            self.DefineAnimation(11, 0, 0, 0.09f, 6);
            self.DefineAnimation(2, -1, 0, 0.06f, -1);
            this.anim = self.Animator;
            // A 40 by 80 collision box centred horizontally on the sprite and extending upward
            // from its origin.
            self.SetCollisionDefinition(-20, -80, 40, 80);
            State = Action.Roaming;
            checkRect = new Rectangle(self.X, self.Y - 50, 150, 50);

            dust = TextureSprite.CreateSprite(level, "Enemies\\Taurbore\\sprDust_71x27", 71, 27, self.X, self.Y, null);
            dust.setOriginBottom();
            dust.SetCollisionDefinition(-1, -27, 2, 12);
            dust.AddToLayer(level);
            // The dust sprite carries the gravity; LockDustToSprite copies its Y back to the body,
            // so the body rises and falls with the dust.
            dustGrav = MovementCreator.CreateGravityMovement(dust, level);
            dust.AddAnimator(dustGrav);
            dust.CreateAnimations(level, 2);
            dust.DefineAnimation(11, -1, 0, 0.12f, -1);
            dust.DefineAnimation(8, -1, 5, 0.06f, -1);
            dust.Animator.PlayAnimation(0);

            chargeEffect = TextureSprite.CreateSprite(level, "Enemies\\Taurbore\\sprTaurBoreChargeEffect_93x77_strip6", 93, 77, self.X, self.Y, level.layerDictionary["frontLayer"]);
            chargeEffect.setOriginBottom();
            chargeEffect.CreateAnimations(level, 1);
            chargeEffect.DefineAnimation(6, -1, 0, 0.12f, -1);
            chargeEffect.Visible = false;
            // The solid-colour shader is used for hit flashes; its colour is switched to red on
            // the killing hit.
            self.SpriteRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            (self.SpriteRenderer.shader as FullColorShader).LoadEffect();

            this.enemyDamage = 10;
            // Ten points of health. Each ordinary bullet removes one, whatever its damage value.
            health = 10;
        }

        /// <summary>
        /// Setting State first resets contact damage to 10 and then starts the new state's
        /// animation. SpottedHero, Teleporting and Charging also turn the sprite toward the hero.
        /// Charging raises contact damage to 20, restarts the 40-frame timer, zeroes the speed and
        /// syncs the sub-pixel x. None plays nothing.
        /// </summary>
        private Action State
        {
            get { return state; }
            set
            {
                state = value;
                enemyDamage = 10;
                switch (value)
                {
                    case Action.Roaming:
                        anim.PlayAnimation(0);
                        break;
                    case Action.ReturnToArea:
                        anim.PlayAnimation(1);
                        break;
                    case Action.SpottedHero:
                        anim.PlayAnimation(2);
                        self.flipped = self.X < level.hero.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                        break;
                    case Action.Teleporting:
                        anim.PlayAnimation(3);
                        self.flipped = self.X < level.hero.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                        break;
                    case Action.Charging:
                        this.self.flipped = this.self.X < this.level.hero.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                        this.timer = 40;
                        x = this.self.X;
                        this.currentSpeed = 0;
                        this.enemyDamage = 20;
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);
            // A null bullet or any explosive damage kills in one hit, with a random steam
            // direction.
            if (bullet == null || bullet.explosiveDamage > 0)
            {
                flashingDelay = 7;
                SetShakeAmount(6, 0, true);
                AudioManager.PlaySound("TaurboreDeath", "sndEnemyDeath");
                CreateWhiteCircleEffect(self.X, self.Y - 32);
                CreateHitSteamEffect(self.X, self.Y - 32, Utility.Randomize(6.14f), 180, 12, 8);
                FullColorShader shader = (self.SpriteRenderer.shader as FullColorShader);
                shader.SetColor(Color.Red);
                health = 0;
            }
            else
            {
                health--;
                // After an ordinary hit, bullets that touch the Taurbore are destroyed.
                bulletCollision = BulletCollisionType.Destroy;
                CreatePixelParticle(self.X, self.Y - 32, bullet.Angle + Utility.ToRadians(180), 35f, 8, 8, bullet.pixelColorList);
                if (health <= 0)
                {
                    flashingDelay = 7;
                    SetShakeAmount(6, 0, true);
                    AudioManager.PlaySound("TaurboreDeath", "sndEnemyDeath");
                    CreateWhiteCircleEffect(self.X, self.Y - 32);
                    CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180, 12, 8);
                    FullColorShader shader = (self.SpriteRenderer.shader as FullColorShader);
                    shader.SetColor(Color.Red);
                    // Only the ordinary killing path zeroes contact damage.
                    enemyDamage = 0;
                }
                else
                {
                    SetShakeAmount(3, 0, true);
                    flashingDelay = 7;
                    AudioManager.PlaySound("TaurboreHit", "sndHit");
                    CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180, 3, 8);
                }
            }
            if (health <= 0)
            {
                // None has no case in Update, so all behaviour stops and CheckFlashing finishes
                // the death.
                State = Action.None;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }
            switch (State)
            {
                case Action.Roaming:
                    Roam();
                    break;
                case Action.SpottedHero:
                    // Once the spotting animation ends, the teleport begins; until then the
                    // Taurbore keeps turning to face the hero.
                    if (anim.animationJustFinished)
                    {
                        State = Action.Teleporting;
                    }
                    if (self.X > level.hero.X)
                    {
                        self.flipped = SpriteEffects.FlipHorizontally;
                    }
                    else if (self.X < level.hero.X)
                    {
                        self.flipped = SpriteEffects.None;
                    }
                    break;
                case Action.Teleporting:
                    Teleport();
                    break;
                case Action.Charging:
                    Charge();
                    break;
                case Action.ReturnToArea:
                    // Walking back: whenever animation 0 reports that it has just finished, the
                    // Taurbore reverses (goingLeft becomes true when it was facing right). On
                    // other frames it walks one pixel and returns to roaming as soon as its
                    // collision box overlaps a defined rectangle.
                    if (anim.CurrentAnimation == 0 && anim.animationJustFinished)
                    {
                        goingLeft = self.flipped == SpriteEffects.None;
                        self.flipped = goingLeft ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    }
                    else if (anim.CurrentAnimation == 0)
                    {
                        if (goingLeft)
                        {
                            self.X--;
                        }
                        else
                        {
                            self.X++;
                        }
                        if (IsInOkArea())
                        {
                            State = Action.Roaming;
                        }
                    }
                    break;
            }
            CheckFlashing();
            LockDustToSprite();
        }

        /// <summary>
        /// Flashes while flashingDelay runs. Once the flash is over, a Taurbore with health at or
        /// below zero and no shake offset left drops its item, explodes, and destroys itself along
        /// with its dust and charge-effect sprites.
        /// </summary>
        private void CheckFlashing()
        {
            if (flashingDelay > 0)
            {
                self.SpriteRenderer.SetUseEffect(true);
                flashingDelay--;
            }
            else
            {
                self.SpriteRenderer.SetUseEffect(false);
                if (health <= 0 && self.offsetX == 0 && self.offsetY == 0)
                {
                    DropItem(self);
                    level.effects.CreateExplosionEffect(self.X, self.Y, level.spriteLayer);
                    CreateSmokeEffect(self.X, self.Y, 15, 8);
                    level.cam.SetShakeAmount(3f, 0.25f);
                    AudioManager.PlaySound("TaurboreExplode", "sndExplosionSmall2");
                    dust.destroy();
                    chargeEffect.destroy();
                    self.destroy();
                }
            }
        }

        /// <summary>
        /// Body X drives the dust and dust Y drives the body, so horizontal moves come from the
        /// state logic and vertical moves from the dust's gravity.
        /// </summary>
        private void LockDustToSprite()
        {
            dust.X = self.X;
            dust.flipped = self.flipped;
            self.Y = dust.Y;
        }

        /// <summary>
        /// Acts only when animation 4 or 5 is current, both reached after the animation 3 that the
        /// State setter starts. At the end of 4 it reappears 200 pixels past the hero and turns
        /// around; at the end of 5 it starts charging. Example: with the hero at 500 and the
        /// Taurbore at 300, it moves to 700 and now faces left, toward the hero.
        /// </summary>
        private void Teleport()
        {
            if (anim.CurrentAnimation == 4)
            {
                if (anim.animationJustFinished)
                {
                    if (level.hero.X > self.X)
                        self.X = level.hero.X + 200;
                    else
                        self.X = level.hero.X - 200;

                    self.flipped = self.flipped == SpriteEffects.None ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                }
            }
            else if (anim.CurrentAnimation == 5)
            {
                if (anim.animationJustFinished)
                {
                    State = Action.Charging;
                }
            }
        }

        private void Charge()
        {
            if (!self.IsFlipped)
            {
                // The charge effect sits 16 pixels toward the facing side and 5 pixels up, with
                // flickering alpha.
                chargeEffect.X = self.X + 16;
                chargeEffect.Y = self.Y - 5;
            }
            else
            {
                chargeEffect.X = self.X - 16;
                chargeEffect.Y = self.Y - 5;
            }
            chargeEffect.Alpha = 0.5f + Utility.Randomize(0.2f);
            chargeEffect.IsFlipped = self.IsFlipped;
            // Each frame the speed moves Decel toward zero. Launched at ±8, it takes about 40
            // frames to fall below 4. While its size is between 3.8 and 4 it is snapped back to 4,
            // holding the charge at minimum speed. Below 3.8 it is zeroed and the effect hidden,
            // which keeps the speed at 0 before launch.
            if (goingLeft)
            {
                this.currentSpeed += Decel;
            }
            else
            {
                this.currentSpeed -= Decel;
            }
            if (Utility.Abs(currentSpeed) < MinChargeSpeed)
            {
                if (Utility.Abs(currentSpeed) > MinChargeSpeed - 0.2f)
                {
                    if (goingLeft)
                    {
                        currentSpeed = -MinChargeSpeed;
                    }
                    else
                    {
                        currentSpeed = MinChargeSpeed;
                    }
                }
                else
                {
                    currentSpeed = 0;
                    chargeEffect.Visible = false;
                }
            }
            if (anim.CurrentAnimation == 5)
            {
                if (anim.CurrentFrame == 4)
                {
                    dust.Animator.PlayAnimation(1);
                }
                if (anim.CurrentFrame == 6)
                {
                    // The charge direction is fixed on frame 6 of animation 5 from the hero's side
                    // at that moment.
                    goingLeft = self.X > level.hero.X;
                    currentSpeed = goingLeft ? -MaxChargeSpeed : MaxChargeSpeed;
                    this.chargeEffect.Visible = true;
                }
            }
            else if (anim.CurrentAnimation == 6)
            {
                // During animation 6 the 40-frame timer ends the charge: animation 0 plays on both
                // the body and the dust, and the timer restarts for the pause.
                if (timer <= 0)
                {
                    anim.PlayAnimation(0);
                    dust.Animator.PlayAnimation(0);
                    timer = 40;
                    chargeEffect.Visible = false;
                }
                timer--;
            }
            else if (anim.CurrentAnimation == 0)
            {
                if (timer <= 0)
                {
                    // After the 40-frame pause it roams if still inside its area, otherwise it
                    // walks back.
                    State = IsInOkArea() ? Action.Roaming : Action.ReturnToArea;
                }
                timer--;
            }
            // No movement during the pause in animation 0.
            if (anim.CurrentAnimation != 0)
            {
                x += currentSpeed;
                self.X = Utility.Floor(x);
            }
        }

        private void Roam()
        {
            // Acts only while animation 0 plays, walking one pixel per frame. On leaving its
            // defined rectangles it reverses, plays animation 1 and steps once in the new
            // direction, then checks for the hero.
            if (anim.CurrentAnimation == 0)
            {
                if (IsInOkArea())
                {
                    if (goingLeft)
                        self.X--;
                    else
                        self.X++;

                    self.flipped = goingLeft ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                }
                else
                {
                    goingLeft = !goingLeft;
                    anim.PlayAnimation(1);
                    if (goingLeft)
                        self.X--;
                    else
                        self.X++;
                }
                LookForHero();
            }
        }

        private bool IsInOkArea()
        {
            // True when the collision box overlaps any of the sprite's defined rectangles; with
            // none defined it is false.
            return self.definedRectangles.Any(rect => rect.Intersects(self.collisionRect));
        }

        private void LookForHero()
        {
            // The check box is 150 wide and 50 tall, sitting on the sprite's Y and extending
            // forward in the walking direction; if the hero's collision box overlaps it,
            // SpottedHero starts.
            if (!goingLeft)
                checkRect = new Rectangle(self.X, self.Y - 50, 150, 50);
            else
                checkRect = new Rectangle(self.X - 150, self.Y - 50, 150, 50);

            if (level.hero.collisionRect.Intersects(checkRect))
            {
                State = Action.SpottedHero;
            }
        }
    }
}
