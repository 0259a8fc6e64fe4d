/*
 * Runs one tinted relic as a state machine. Assigning CurrentState does one-time entry setup, and
 * Update runs the per-frame behaviour for the current state. Every frame ends by setting the
 * sprite's alpha to baseAlpha times spinCenter's alpha. In the orbiting states, Get3DOffset gives
 * a point on a circle of Radius around spinCenter at angle Spin, tilted by Rotation, and its depth
 * value drives scale and draw order. Hit builds up spinForce until the relic is knocked into
 * Falling. Other calls make it float, fall to the ground, sit in a totem or stir.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
    public class OBRelic : BaseEnemyMovement {

        public enum State { Spinning, Falling, InUse, FloatingToPoint, FloatAlongPath, AttachedToTotem, FallToGround, Stir, EaseToSpinPosition }

        const int XOffset = 1458;

        /// <summary>
        /// The orbit centre: its height sets the orbit radius, its alpha multiplies this sprite's
        /// alpha, and its layer is restored after the Falling screen closes.
        /// </summary>
        public TextureSprite spinCenter;
        readonly ItemMovements.PickUpItem pickUp;

        readonly BlendColorShader blendShader;

        readonly RelicColor color;
        Vector2 pos;
        Vector2 velocity;

        Vector2 start;
        Vector2 target;

        float rotateSpeed = 0f;

        BezierPath path;
        float pathRatio;

        float   Spin;
        float   spinVelocity;
        float   spinForce;
        float   baseAlpha;

        float   baseAngle;
        float   scale = 1f;

        /// <summary>
        /// Counts down each frame. In Spinning a positive value forces the full blend flash, and in
        /// Falling it drives the blinking.
        /// </summary>
        int     flashTimer;
        int     afterImageTimer;

        /// <summary>
        /// While positive, Spinning draws the relic at 1.5 times Radius along reflectAngle at scale
        /// 1, instead of on its orbit.
        /// </summary>
        int     reflectTimer;
        Rad     reflectAngle;

        bool    fading;

        public  Rad     Rotation;
        public  Rad     TargetRotation;

        public  float   Radius;
        public  float   TargetRadius;

        public RelicColor RelicColor => color;

        State m_state;
        public State CurrentState {
            get => m_state;
            set {
                m_state = value;
                switch (value) {
                    case State.Spinning:
                        self.Visible = true;
                        // The orbit starts with Rotation and its target at -90 degrees. Spinning's
                        // Update sets Radius and TargetRadius to a quarter of spinCenter's height
                        // every frame, so the half-height set here lasts only until then.
                        Rotation = TargetRotation = Rad.FromDeg(-90);
                        Radius = TargetRadius = spinCenter.Height / 2f;
                        self.angle = 0;
                        flashTimer = 0;
                        break;

                    case State.Falling:
                        self.Alpha = 1;
                        // Adds a screen built around this sprite alone. When that screen closes,
                        // ReturnToSpriteLayer moves the sprite back to spinCenter's layer.
                        var spinner = new SelectiveUpdateScreen(level, 60, new Sprite[] { self });
                        spinner.OnClose += ReturnToSpriteLayer;
                        GameInfo.ScreenManager.AddScreen(spinner);
                        // The relic launches at speed 5 along -45 degrees when its X is below
                        // 1788, otherwise along -135 degrees. The flashTimer of 100 feeds the
                        // blink in Update.
                        var angle = self.X < 1788 ? -Geometry.Rad(45) : -Geometry.Rad(135);
                        velocity = Geometry.ToVector(5f, angle);
                        flashTimer = 100;
                        break;

                    case State.InUse:
                        // MathHelper.WrapAngle brings Spin into the range -π to π, so InUse eases
                        // it back to 0 over at most half a turn instead of unwinding every
                        // accumulated turn.
                        Spin = MathHelper.WrapAngle(Spin);
                        break;

                    case State.FloatingToPoint:
                        pos = self.Pos;
                        self.Visible = true;
                        break;

                    case State.FloatAlongPath:
                        pos = self.Pos;
                        self.Visible = true;
                        break;

                    case State.AttachedToTotem:
                        // Start, target and pos are all reset to the sprite's current position.
                        // The distance to target is therefore 0, and the Update branch that
                        // advances the linear tween runs.
                        target = start = pos = self.Pos;
                        self.Visible = true;
                        self.angle = -Geometry.Rad(70);
                        pathRatio = 0f;
                        level.AddToEnemyList(self);
                        break;

                    case State.FallToGround:
                        scale = 1f;
                        self.Visible = true;
                        break;

                    case State.Stir:
                        start = self.Pos;
                        // Stir lifts the relic 60 px over 50 frames, adding 0.02 to pathRatio each
                        // frame. The tilt it had when Stir began is kept as baseAngle, which
                        // Update then eases toward 0.
                        target = self.Pos + new Vector2(0f, -60f);
                        pathRatio = 0f;
                        baseAngle = self.angle;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The tint depends on the colour. Alpha starts at 0, and Update multiplies in baseAlpha,
        /// so the relic stays invisible until Show sets baseAlpha to 1. The PickUpItem is attached
        /// but inactive, with a carry offset of -22.
        /// </summary>
        public OBRelic(Level level, TextureSprite self, RelicColor color, TextureSprite spinCenter) : base(level, self) {
            this.spinCenter = spinCenter;
            this.color = color;
            switch (color) {
                case RelicColor.Red: {
                    self.Tint = Color.FromNonPremultiplied(255, 200, 200, 255);
                    break;
                }
                case RelicColor.Blue: {
                    self.Tint = Color.FromNonPremultiplied(200, 200, 255, 255);
                    break;
                }
                case RelicColor.Green: {
                    self.Tint = Color.FromNonPremultiplied(200, 255, 200, 255);
                    break;
                }
            }

            self.CreateAnimations(level, 1, false, default);
            self.DefineAnimation(24, 0, 0, 0.06f, -1, "", default);
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            blendShader = new BlendColorShader(_spriteHandler, Color.White, 0f);

            // GameInfo.UniqueSpriteId is appended, so each relic gets its own sprite id.
            self.spriteID = "Relic" + GameInfo.UniqueSpriteId;
            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();
            self.Shader = blendShader;
            self.Alpha = 0;

            pickUp = new ItemMovements.PickUpItem(level, self);
            pickUp.active = false;
            pickUp.CarryOffsetY = -22;
            pickUp.throwable = true;
            self.AddAnimator(pickUp);

            scale = 1f;
        }

        /// <summary>
        /// Stores the launch speed, angle and spin, and starts from the sprite's current position.
        /// The state setter then resets scale and makes the sprite visible.
        /// </summary>
        public void FallToGround(float force, Rad angle, float rotateSpeed) {
            this.rotateSpeed = rotateSpeed;
            pos = self.Pos;
            velocity = Geometry.ToVector(force, angle);
            CurrentState = State.FallToGround;
        }

        public void PlugIntoTotemPart(TotemPart totemPart) {
            this.pos = totemPart.self.Pos;
            CurrentState = State.AttachedToTotem;
        }

        public void SetPos(Vector2 pos) {
            this.pos = pos;
            self.SetPosition(pos);
        }

        public bool IsShielding => CurrentState == State.Spinning;

        void ReturnToSpriteLayer() => self.Layer = spinCenter.Layer;

        public void UsePower() => CurrentState = State.InUse;

        public void FadeOut() => fading = true;

        /// <summary>
        /// Unlike FadeOut, which only sets the flag, this drops alpha and baseAlpha to 0 at once.
        /// </summary>
        public void Remove() {
            self.Alpha = 0;
            baseAlpha = 0;
            fading = true;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            // Only a hero spin attack reacts, and only while the relic is attached and resting at
            // its target. It plays animation 0 and aims the target 10 px away at 20 degrees, so
            // the AttachedToTotem update then finds pos more than 1 px from target.
            if (CurrentState == State.AttachedToTotem && bullet.bulletType == BulletType.HeroSpinAttack && Geometry.DistanceTo(pos, target).IsCloseTo(0)) {
                self.Animator.PlayAnimation(0);
                start = pos;
                target = pos + Geometry.ToVector(10, Geometry.Rad(20));
                pathRatio = 0f;
            }
        }

        public bool IsSpinning => CurrentState == State.Spinning;

        /// <summary>
        /// bulletSpr must be non-null. Whatever angle the bullet supplied, reflectAngle ends as the
        /// direction from spinCenter's centre to bulletSpr's centre. Spinning uses that direction
        /// for the next 29 frames.
        /// </summary>
        public void Reflect(BulletMovements.BulletMovement bullet, Sprite bulletSpr) {
            if (bullet != null) {
                bullet.Reflect(self);
                reflectAngle = Parse.AsRad(bullet.Angle);
            }

            reflectAngle = Parse.AsRad(Geometry.PointDirection(spinCenter.CenterPos, bulletSpr.CenterPos));
            reflectTimer = 30;
        }

        /// <summary>
        /// Ignored unless the relic is Spinning. For a bullet hit the colour replaces multiplier:
        /// Red 100, Green 0.18, Blue 0.117. Each hit then adds 0.0015 * multiplier to spinForce,
        /// and passing 0.01 switches the relic to Falling. One Red bullet is enough, Green takes
        /// about 38 bullets and Blue about 57. A non-bullet hit with the default multiplier adds
        /// 0.003, so the fourth one knocks the relic loose.
        /// </summary>
        public void Hit(bool isBullet = true, float multiplier = 1) {
            if (CurrentState != State.Spinning) 
                return;
            flashTimer = 3;
            SetShakeAmount(2, 2);
            
            var pitch = 0f;
            if (isBullet) {
                switch (color) {
                    case RelicColor.Red: {
                        multiplier = 100f;
                        break;
                    }
                    case RelicColor.Green: {
                        multiplier = 0.12f;
                        multiplier *= 1.5f;
                        break;
                    }
                    case RelicColor.Blue: {
                        multiplier = 0.09f;
                        multiplier *= 1.3f;
                        break;
                    }
                }

                spinVelocity    += 1f * multiplier;
                // Pitch uses spinForce from before this hit. It runs from -0.25 at zero force to
                // about 0.5 near the threshold. The pitched reflect sound plays only once
                // spinForce exceeds about 0.0033, and never for non-bullet hits, whose pitch stays
                // 0.
                pitch            = (spinForce / 0.01f * 0.75f) - 0.25f;
            }
            else 
                multiplier *= 2;

            spinForce       += 0.0015f * multiplier;
            if (spinForce > 0.01f) {
                AudioManager.PlaySound("OwlboyRelicHit", "solusHitRelic");
                CurrentState = State.Falling;
            }
            else if (pitch > 0) 
                AudioManager.PlaySoundPitched("OwlboyRelicHit", "sndReflect01", pitch);
        }

        public void FloatTo(Vector2 target) {
            this.target = target;
            target.Y -= 60;
            CurrentState    = State.FloatingToPoint;
        }

        /// <summary>
        /// With shouldSpin, all spin physics and fading are reset before orbiting. Otherwise the
        /// relic floats toward whatever target was last set. Both paths set baseAlpha to 1 and keep
        /// the relic updating offscreen.
        /// </summary>
        public void Show(bool shouldSpin = true) {
            if (shouldSpin) {
                CurrentState    = State.Spinning;
                self.UpdateOffscreen = true;
                baseAlpha       = 1;
                spinVelocity    = 0;
                spinForce       = 0;
                Spin            = 0;
                fading          = false;
            }
            else {
                baseAlpha       = 1;
                self.UpdateOffscreen = true;
                CurrentState    = State.FloatingToPoint;
            }
        }

        /// <summary>
        /// Only stores the curve and rewinds pathRatio. The FloatAlongPath state must be entered
        /// separately, and that state needs this call first or the path is null.
        /// </summary>
        public void FloatAlongPath(Vector2 q1, Vector2 q2, Vector2 q3, Vector2 q4) {
            path      = new BezierPath(q1, q2, q3, q4);
            pathRatio = 0;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            
            switch (CurrentState) {
                // The relic eases 10% of the way per frame toward its orbit spot, while scale
                // steps by at most 0.01 toward the depth-based size. zOrder grows with scale.
                case State.EaseToSpinPosition:
                    var offset   = Get3DOffset();
                    var spinPos  = spinCenter.CenterPos + new Vector2(offset.X, offset.Y);
                    pos          = pos.EaseTowards(0.1f, spinPos);

                    var scaleMod = -offset.Z * 0.005f;
                    scale        = scale.StepTowards(0.01f, 1 + scaleMod);
                    self.SetScale(scale);
                    self.zOrder  = (int)(100000 * scale);
                    self.SetPosition(pos);
                    break;

                case State.Spinning:
                    Radius          = TargetRadius = spinCenter.Height / 4f;
                    // spinForce feeds spinVelocity, which is damped by 0.95 each frame. Velocity
                    // therefore settles at 19 times the force; for example a force of 0.005
                    // settles near 0.095 radians per frame.
                    spinVelocity   += spinForce;
                    spinVelocity   *= 0.95f;
                    Spin           += spinVelocity;
                    Radius          = Radius.StepTowards(0.2f, TargetRadius);
                    Rotation        = Rotation.EaseTowards(0.1f, TargetRotation);

                    var offset1     = Get3DOffset();
                    pos             = spinCenter.CenterPos + new Vector2(offset1.X, offset1.Y);
                    // Depth comes from Get3DOffset's Z. With Z of 50, scale is 0.75 and zOrder is
                    // -50. With Z of -50, scale is 1.25 and zOrder is 50.
                    var scaleMod1   = -offset1.Z * 0.005f;
                    self.SetScale(1 + scaleMod1);
                    self.zOrder     = (int)-offset1.Z;
                    self.SetPosition(pos);

                    // After a flash the blend fades by 0.02 per frame, reaching 0 from 1 in 50
                    // frames, and the effect is switched off at 0.
                    blendShader.Alpha = blendShader.Alpha.StepTowards(0.02f, 0f);
                    self.UseEffect  = blendShader.Alpha > 0;

                    flashTimer--;
                    // Hit sets flashTimer to 3, and the decrement comes first, so the full flash
                    // covers two frames.
                    if (flashTimer > 0) {
                        blendShader.Alpha = 1;
                            
                        self.Shader     = blendShader;
                        self.UseEffect  = true;
                        blendShader.Alpha = 1;
                    }
                    else
                        self.Shader     = blendShader;

                    // While alpha is above 0.5, an afterimage particle is left every 4 frames.
                    afterImageTimer -= 1;
                    if (afterImageTimer <= 0) {
                        if (self.Alpha > 0.5f) 
                            LeaveAfterImage();
                        afterImageTimer = 4;
                    }

                    // Fading only advances in this state. It steps baseAlpha down by 0.2, reaching
                    // 0 from 1 in five frames.
                    if (fading) 
                        baseAlpha = baseAlpha.StepTowards(0.2f, 0f);

                    reflectTimer--;
                    if (reflectTimer > 0) {
                        self.SetScale(1);
                        self.zOrder     = 0;

                        var refPos      = spinCenter.CenterPos + Geometry.ToVector(Radius * 1.5f, reflectAngle);
                        self.SetPosition(refPos);
                    }
                    break;

                case State.Falling: {
                    flashTimer--;
                    blendShader.Alpha   = 1;
                    self.Shader         = blendShader;
                    // The flash is on for 5 frames and off for 5 while flashTimer is positive.
                    // After that, C# remainders of negative numbers are zero or negative, so the
                    // effect stays on.
                    self.UseEffect      = flashTimer % 10 < 5;
                    // Gravity adds 0.16 per frame, and the sprite tilts 0.02 per frame in the
                    // direction of horizontal travel.
                    self.angle         += velocity.X > 0 ? 0.02f : -0.02f;

                    velocity.Y         += 0.16f;
                    pos                += velocity;
                    self.SetPosition(pos);
                    break;
                }

                case State.InUse:
                    Spin            = Spin.EaseTowards(0.1f, 0);
                    Rotation        = Rotation.EaseTowards(0.1f, TargetRotation);
                    
                    self.Shader     = blendShader;
                    blendShader.Alpha = blendShader.Alpha.StepTowards(0.02f, 1f);

                    var v           = Get3DOffset();
                    pos             = spinCenter.CenterPos + new Vector2(v.X, v.Y);
                    var scaleMod2   = -v.Z * 0.005f;
                    self.SetScale(1 + scaleMod2);
                    self.zOrder     = (int)-v.Z;
                    self.SetPosition(pos);
                    self.UseEffect  = true;

                    // The radius starts shrinking by 1 px per frame only once Rotation is within
                    // 0.1 of its target. For example, a radius of 50 reaches 0 after 50 frames,
                    // and the sprite is hidden at that point.
                    if (Rotation.CloseTo(TargetRotation, 0.1f)) {
                        TargetRadius = 0;
                        Radius = Radius.StepTowards(1f, TargetRadius);
                        if (Radius.IsCloseTo(TargetRadius))
                            self.Visible = false;
                    }
                    break;

                case State.FloatingToPoint: {
                    // Spin is reused as a bobbing phase, giving ±10 px of vertical draw offset
                    // while pos steps toward target.
                    Spin      += 0.01f;
                    self.offsetY = (int)(Geometry.Sin(Spin) * 10);
                    pos       = pos.StepTowards(Vector2.One, target);
                    self.SetPosition(pos);
                    break;
                }

                case State.FloatAlongPath: {
                    // pathRatio grows by 0.02 per frame and is combined with 1 through Utility.Max
                    // before sampling the Bezier path.
                    pathRatio += 0.02f;
                    pathRatio = Utility.Max(pathRatio, 1f);
                    pos = path.PositionAt(pathRatio);
                    self.SetPosition(pos);
                    break;
                }

                case State.FallToGround: {
                    self.UseEffect = false;
                    // Gravity applies only while the point 16 px below pos is free, and 1% drag
                    // applies every frame.
                    if (level.col.IsObstacle((int)pos.X, (int)pos.Y + 16) == false)
                        velocity.Y += 0.16f;
                    velocity *= 0.99f;
                    pos += velocity;
                    self.SetPosition(pos);
                    self.angle += rotateSpeed;

                    // On touching ground 14 px below pos, rotation stops. A downward speed above 1
                    // bounces back at 10%, so 3 becomes -0.3, and a smaller one becomes 0.
                    // Horizontal speed below 1 is zeroed, which includes every leftward speed;
                    // otherwise it keeps 20%.
                    if (level.col.IsObstacle((int)pos.X, (int)pos.Y + 14)) {
                        rotateSpeed = 0f;
                        if (velocity.Y > 1f)
                            velocity.Y *= -0.1f;
                        else
                            velocity.Y = 0f;

                        if (velocity.X < 1f)
                            velocity.X = 0f;
                        else
                            velocity.X *= 0.2f;
                        
                        // Lifts pos one pixel at a time until the probe point is clear. The sprite
                        // itself was already placed this frame, so it picks up the lifted pos on
                        // the next frame.
                        while (level.col.IsObstacle((int)pos.X, (int)pos.Y + 14))
                            pos.Y -= 1;
                    }
                    break;
                }

                case State.AttachedToTotem: {
                    // While pos is more than 1 px from target, hit lines are made on the first
                    // frame the animator is still active, and the animator is then turned off.
                    // Near the target, pathRatio advances and pos is tweened linearly from start
                    // to target.
                    if (Geometry.DistanceTo(pos, target) > 1) {
                        if (self.Animator.active) {
                            level.effects.CreateHitLines(self.X, self.Y, 3);
                            self.Animator.active = false;
                        }
                    }
                    else {
                        pathRatio += 0.02f;
                        pos = Tween.ByFunction(start, target, pathRatio, Tween.LinearTween);
                    }
                    break;
                }

                case State.Stir: {
                    pathRatio += 0.02f;
                    pathRatio = Utility.Max(pathRatio, 1f);
                    pos       = Tween.ByFunction(start, target, pathRatio, Tween.EaseOutSine);
                    self.SetPosition(pos);

                    baseAngle = Utility.EaseTowards(baseAngle, 0.1f, 0);
                    // The wobble is sin(2π · pathRatio) · pathRatio, added to the easing
                    // baseAngle. For example, at pathRatio 0.25 it adds 0.25 radians, and at 1 it
                    // is back to 0.
                    var angleOffset = Geometry.Sin(pathRatio * (float)Rad.TwoPi) * pathRatio;
                    self.angle = baseAngle + angleOffset;
                    break;
                }
            }

            // This runs in every state, so fading spinCenter also fades the relic.
            self.Alpha = baseAlpha * spinCenter.Alpha;
        }

        /// <summary>
        /// Takes the polar point (Radius, Spin) and turns its first component x into a vector along
        /// Rotation. That vector is added to a copy of itself offset vertically by a tenth of the
        /// second component y. Y is returned as Z for depth.
        /// </summary>
        Vector3 Get3DOffset() {
            var result = Geometry.ToVector(Radius, Spin);
            var x      = result.X;
            var y      = result.Y;
            
            var rotResult = Geometry.ToVector(x, Rotation);
            var rotOffset = rotResult.WithOffset(0f, y * 0.1f);

            var finalPos = rotResult + rotOffset;
            return new Vector3(finalPos, y);
        }

        /// <summary>
        /// Spawns a 3x3 glow particle at a random point within 8 px of the relic. It shares the
        /// relic's tint and layer and draws 5 below the relic's zOrder.
        /// </summary>
        void LeaveAfterImage() {
            var pos           = self.Pos.WithInflate(8, 8).RandomPos();
            var sprite        = TextureSprite.CreateSprite(level, "Effects\\particle_3x3_strip36", 3, 3, pos, self.Layer);
            var glow          = new RelicGlow(level, sprite);
            var anim          = new LightweightAnimator(level, sprite, 33, 0.06f, false);

            sprite.UpdateOffscreen = true;
            sprite.Tint       = self.Tint;
            sprite.zOrder     = self.zOrder - 5;
            sprite.AddAnimator(glow);
            sprite.AddAnimator(anim);
        }

        /// <summary>
        /// Makes a particle rise with an upward acceleration of 0.02 per frame while it wobbles ±2
        /// px sideways on a sine stepped 0.4 per frame. It loses 0.02 alpha per frame, so from full
        /// alpha it is destroyed after 50 frames.
        /// </summary>
        class RelicGlow : SpriteAnimator {
            Vector2 pos;
            Vector2 velocity;
            float sinStep;

            public RelicGlow(Level level, TextureSprite self) : base(level, self) {
                pos     = self.Pos;
                sinStep = (float)Rad.Random;
            }

            public override void Update(Sprite parent) {
                base.Update(parent);

                if (!active)
                    return;

                velocity.Y -= 0.02f;
                sinStep += 0.4f;
                if (sinStep > (float)Rad.TwoPi) 
                    sinStep -= (float)Rad.TwoPi;
                Geometry.FastSinWrapped(sinStep, out var amt);
                self.offsetX = (int)(amt * 2);

                self.Alpha -= 0.02f;
                if (self.Alpha <= 0)
                    self.destroy();

                pos += velocity;
                self.SetPosition(pos);
            }
        }
    }
}
