/*
 * Builds and drives tentacle-like arms for an arm monster. Each Arm owns a list of small sprites
 * linked by a chain movement. Every frame it grows its reach, lays the parts out along a sine wave
 * from its base, ticks the chain, sets draw order and clamps heights. ArmPositioner gives each
 * group of arms a fan of target angles based on the hero's direction, and counts destroyed shield
 * arms that need regrowing. The tip part carries an ArmWebPoint. Once a web tangles it, the arm is
 * deactivated and its chain is swapped for a VelocityChain with gravity and momentum. The web then
 * pulls the arm until it hangs still and the arm is killed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnvironmentMovements;

namespace Owlboy.GameMovements.EnemyMovements.ArmMonsterParts
{
    public class Arm : SpriteAnimator {
        /// <summary>
        /// A subclass's GetNumParts override decides the part count, and one extra part is made, so
        /// the default 10 gives 11 sprites whose last one holds the web point. Setting ArmState to
        /// Growing here only sets appearDelay to 1, because parts is still null, so the arm appears
        /// on its first growth frame.
        /// </summary>
        public Arm(Level level, TextureSprite self, RelativePositioner positioner, IMonsterArmBase monster) : base(level, self) {
            this.positioner = positioner;
            this.Monster = monster;
            amplitude = 30f;
            waveLength = 40f;
            ArmState = State.Growing;
            parts = new List<TextureSprite>();
            CreateArmPart(GetNumParts() + 1);
            var chain = new ChainMovement(parts);
            chain.PointToNext();
            // This 16 is also the per-part length that ArmWebPoint multiplies by the part count to
            // get the arm's longest reach.
            chain.MaxDistance = 16f;
            this.chain = chain;
            foreach (var part in parts) {
                part.Shader = monster.Shader;
            }
        }

        public static Arm MakeRandomArm(Level level, TextureSprite self, RelativePositioner positioner, TextureSprite body, EnemyArmMonster monster) {
            // Each of the three results picks one arm type; any other value throws.
            switch (Utility.Randomize(3)) {
                case 0: return new ShieldArm(level, self, positioner, monster) { Body = body };
                case 1: return new ShootArm(level, self, positioner, monster) { Body = body };
                case 2: return new VineArm(level, self, positioner, monster) { Body = body };
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Matching ignores case. Both shootbot and shootbottom give a bottom shooter, an unknown
        /// name throws, and a null name throws on ToLowerInvariant.
        /// </summary>
        public static Arm MakeArm(Level level, string type, TextureSprite self, RelativePositioner positioner, TextureSprite body, EnemyArmMonster monster) {
            switch (type.ToLowerInvariant()) {
                case "shield": return new ShieldArm(level, self, positioner, monster) { Body = body };
                case "shoot": return new ShootArm(level, self, positioner, monster) { Body = body };
                case "vine": return new VineArm(level, self, positioner, monster) { Body = body };
                case "shoottop": return new ShootArm(level, self, positioner, monster) { Body = body, Top = true };
                case "shootbot":
                case "shootbottom": return new ShootArm(level, self, positioner, monster) { Body = body, Top = false };
                default: throw new Exception("Unhandled arm type given. Expected shield, shoot, or vine.");
            }
        }
        /// <summary>
        /// returns the angle the arm is currently targeting
        /// </summary>
        public virtual float TargetAngle { get; set; }
        public virtual bool Destroyed {
            get { return false; }
        }
        public virtual bool Attacking {
            get { return false; }
        }

        public float Amplitude {
            get { return amplitude; }
            set { amplitude = value; }
        }
        /// <summary>
        /// Entering Growing always restarts the appear delay at 1 and resets every part's scale to
        /// 1, undoing the shrink from UpdateDisappear; Regrow then raises the delay to 10.
        /// </summary>
        protected State ArmState {
            get { return m_state; }
            set {
                m_state = value;
                switch (m_state) {
                    case State.Growing:
                        this.appearDelay = 1;
                        if (parts != null) {
                            foreach (var i in parts) {
                                i.SetScale(1f);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// chainLength stays -1 until CutOffPart is called. After a cut, only the parts before the
        /// cut index are placed and reordered, and never more parts than exist.
        /// </summary>
        protected int ChainLength {
            get {
                if (chainLength == -1) {
                    return parts.Count;
                } else {
                    return Math.Min(chainLength, parts.Count);
                }
            }
        }
        /// <summary>
        /// Decides whether the arm draws in front from the angle of its first part. Unflipped, the
        /// angle is normalized to 0..2π and must lie between 30° and 250°. Flipped, it is wrapped
        /// to -π..π and must lie between -70° and 150°. With no first part the arm stays behind.
        /// </summary>
        private bool CheckArmInForeground {
            get {
                var flip = Monster.Flipped;
                var start = !flip ? Geometry.Rad(30) : -Geometry.Rad(70);
                var end = !flip ? Geometry.Rad(250) : Geometry.Rad(150);
                if (parts.Count < 1 || parts[0] == null) {
                    return false;
                } else {
                    float angle;
                    if (!flip) {
                        angle = (parts[0].angle + MathHelper.TwoPi) % MathHelper.TwoPi;
                    } else {
                        angle = MathHelper.WrapAngle(parts[0].angle);
                    }
                    return Utility.IsWithinRange(angle, start, end);
                }
            }
        }
        /// <summary>
        /// An inactive arm stops after the base update, which is what lets ArmWebPoint take over
        /// chain ticking once it clears active. Growing and Dying count down the appear delay, step
        /// growth and place the parts. Shrinking steps growth back and shrinks the parts. Other
        /// states only tick the chain.
        /// </summary>
        public override void Update(Sprite self) {
            base.Update(self);

            if (!active) { return; }

            switch (ArmState) {
                case State.Growing:
                case State.Dying:
                    CheckAppear();
                    UpdateGrowth();
                    UpdatePositions();
                    break;
                case State.Shrinking:
                    UpdateGrowth();
                    UpdateDisappear();
                    break;
                default:
                    break;
            }
            UpdateChain();

            UpdateZPositions();

            UpdateVerticalClamp();
        }

        /// <summary>
        /// Parts only start shrinking once qb has stepped down to about 0; at 0.05 per frame, a
        /// full-size part vanishes in 20 frames.
        /// </summary>
        protected void UpdateDisappear() {
            if (Utility.IsCloseTo(qb, 0f)) {
                foreach (var part in parts) {
                    var scale = part.GetScale();
                    scale = scale.StepTowards(0.05f, 0f);
                    part.SetScale(scale);
                }
            }
        }

        /// <summary>
        /// Keeps every part's Y inside a band built from the clamp rectangle. While the arm's X is
        /// at or left of rect.X - 100, the band is the rectangle stretched 100 up and 100 down. It
        /// narrows linearly to the rectangle itself at rect.X. Example: a rect at X 500, Y 300 with
        /// height 100 and an arm X of 450 give weight 0.5, top 275 and bottom 475.
        /// </summary>
        protected void UpdateVerticalClamp() {
            if (verticalClampRectangle != null) {
                var height = 200;
                var rect = verticalClampRectangle.Value;
                var far = new Rectangle(rect.X, rect.Y - (height/2), rect.Width, rect.Height + height);
                foreach (var part in parts) {
                    var weight = Utility.Clamp((this.self.X + (height/2) - rect.X) / (float)(height/2), 0f, 1f);
                    var realTop = (int)(far.Y + (rect.Y - far.Y) * weight);
                    var realBottom = (int)(far.Bottom + (rect.Bottom - far.Bottom) * weight);
                    part.Y = part.Y.Clamp(realTop, realBottom);
                }
            }
        }

        /// <summary>
        /// Only the first rectangle given is kept; later calls are ignored.
        /// </summary>
        public void SetVerticalClampRectangle(Rectangle rect) {
            if (this.verticalClampRectangle == null) {
                verticalClampRectangle = rect;
            }
        }
        public TextureSprite Body { get; set; }

        public virtual void Attack() {
        }
        /// <summary>
        /// Cuts the chain at index and limits ChainLength, so later placement and z-ordering only
        /// touch the parts before the cut.
        /// </summary>
        public void CutOffPart(int index) {
            var chain = this.chain as ChainMovement;
            chain.CutOffPart(index);
            this.chainLength = index;
        }
        /// <summary>
        /// Restarts growth with a 10 frame wait before the appear sound and dust.
        /// </summary>
        public void Regrow() {
            ArmState = State.Growing;
            appearDelay = 10;
        }
        /// <summary>
        /// Dying keeps the growth and placement steps of Growing, but switches placement to
        /// WrithePart, which also advances the wave phase.
        /// </summary>
        public void StartWrithing() {
            ArmState = State.Dying;
        }
        protected enum State {
            Hidden,
            Growing,
            Moving,
            Dying,
            Shrinking,
        }

        protected virtual int GetNumParts() { return 10; }
        protected virtual int GetMaxWidth() { return 120; }

        /// <summary>
        /// Advances the wave phase by 10 each frame, which scrolls the sine along the arm, then
        /// lets the chain relax the parts.
        /// </summary>
        protected virtual void UpdateChain() {
            sinOffset += 10f;
            chain.Tick();
        }
        /// <summary>
        /// In Dying, sinOffset grows by 0.05 for each placed part, so an 11 part arm adds 0.55 per
        /// frame on top of the 10 from UpdateChain.
        /// </summary>
        protected virtual void UpdatePositions() {
            for (var i = 0; i < this.ChainLength; i++) {
                if (ArmState != State.Dying) {
                    AdjustPart(i);
                } else {
                    sinOffset += .05f;
                    WrithePart(i);
                }
            }
        }
        /// <summary>
        /// Foreground arms get z values from 100 upward and background arms from -100 upward. The
        /// value rises by one per part toward the tip, so parts keep a fixed order within the arm.
        /// </summary>
        protected virtual void UpdateZPositions() {
            var foreground = CheckArmInForeground;
            for (var i = 0; i < this.ChainLength; i++) {
                if (foreground) {
                    this.parts[i].zOrder = 100 + i;
                } else {
                    this.parts[i].zOrder = -100 + i;
                }
            }
        }

        /// <summary>
        /// Places a part along the positioner's angle at fraction t of the current reach, where t
        /// is 0 at the base and 1 at the tip. It then pushes the part sideways by a sine whose
        /// height grows with t, so the base stays put. Example: a reach of 120 and index 5 of 11
        /// parts give t 0.5, 60 out along the angle, and a sideways offset of sin((sinOffset + 60)
        /// / 40) × 15.
        /// </summary>
        protected void AdjustPart(int index) {
            var part = parts[index];
            var t = (float)index / (parts.Count - 1);
            var distFinal = t * dist;
            var totalAngle = positioner.OrigAngle;
            var basePos = Geometry.ToVectorFast(distFinal, totalAngle);
            Vector2 pos = self.Pos + basePos;
            var sinMaxOffset = amplitude * t;
            var sinOffsetAmt = (float)Math.Sin((sinOffset + distFinal) / waveLength) * sinMaxOffset;
            var artificialSine = Geometry.ToVectorFast(sinOffsetAmt, totalAngle + Geometry.Rad(90));
            pos = pos + artificialSine;
            part.SetPosition(pos);
        }
        /// <summary>
        /// Same layout as AdjustPart, but using Geometry.ToVector instead of ToVectorFast;
        /// subclasses can override it.
        /// </summary>
        protected virtual void WrithePart(int index) {
            var part = parts[index];
            var t = (float)index / (parts.Count - 1);
            var distFinal = t * dist;
            var totalAngle = positioner.OrigAngle;
            var basePos = Geometry.ToVector(distFinal, totalAngle);
            Vector2 pos = self.Pos + basePos;
            var sinMaxOffset = amplitude * t;
            var sinOffsetAmt = (float)Math.Sin((sinOffset + distFinal) / waveLength) * sinMaxOffset;
            var artificialSine = Geometry.ToVector(sinOffsetAmt, totalAngle + Geometry.Rad(90));
            pos = pos + artificialSine;
            part.SetPosition(pos);
        }

        /// <summary>
        /// Counts appearDelay down. On the frame it reaches 0, it fires the sound and a landing
        /// dust turned 90° from the arm's angle field; once at 0 it does nothing.
        /// </summary>
        private void CheckAppear() {
            if (appearDelay > 0) {
                appearDelay--;
                if (appearDelay == 0) {
                    AudioManager.PlaySound("armAppear", "impact");
                    var dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                    if (dust != null) {
                        dust.angle = angle + Geometry.Rad(90);
                    }
                }
            }
        }
        protected virtual void UpdateGrowth() {
            // Stepping stops once qb reaches 1, so when Dying starts from a full arm it writhes at
            // full length; Shrinking steps it back to 0 for UpdateDisappear.
            if (appearDelay == 0 && (qb < 1f || ArmState == State.Shrinking)) {
                // Only Growing heads for full size; Shrinking, and a Dying state started before
                // full size, step qb back toward 0. At 0.02 per frame, a full grow or retract
                // takes 50 frames. The reach is the eased qb scaled up to GetMaxWidth, 120 by
                // default.
                var to = ArmState == State.Growing ? 1 : 0;
                qb = qb.StepTowards(0.02f, to);
                dist = Tween.ByFunction(0f, GetMaxWidth(), qb, Tween.EaseOutSine);
            }
        }

        /// <summary>
        /// -1 means uncut; CutOffPart sets it to the cut index.
        /// </summary>
        private int chainLength = -1;
        protected int appearDelay;

        /// <summary>
        /// Growth progress from 0 to 1, eased into dist, the arm's current reach.
        /// </summary>
        protected float qb;
        protected float dist;
        /// <summary>
        /// Wave phase, added to each part's distance before taking the sine.
        /// </summary>
        protected float sinOffset;
        protected float waveLength;
        protected float amplitude;
        public float angle;

        public IChainMovement chain;
        public IMonsterArmBase Monster;
        public List<TextureSprite> parts;
        protected RelativePositioner positioner;
        Rectangle? verticalClampRectangle = null;
        float ratio = 0f;

        private State m_state;

        /// <summary>
        /// Creates amount 32×32 sprites with middle origins at the arm's origin. Only the last one,
        /// the tip, gets the ArmWebPoint that lets webs grab the arm.
        /// </summary>
        protected virtual void CreateArmPart(int amount) {
            for (var i = 0; i < amount; i++) {
                var newPart = TextureSprite.CreateSprite(level, "black", 32, 32, self.X, self.Y, self.Layer, true);
                newPart.setOriginMiddle();
                this.parts.Add(newPart);
                if (i == amount - 1) {
                    this.parts[i].AddAnimator(new ArmWebPoint(this.level, this.parts[i], this, positioner));
                }
            }
        }
        /// <summary>
        /// Scatters every part with a random drift of up to 2 in a random direction and fades it
        /// out. active is cleared either way, so a second call adds no more effects.
        /// </summary>
        public void Kill() {
            if (active) {
                foreach (var part in parts) {
                    Vector2 ve = Geometry.ToVector(Utility.Randomize(2f), Utility.Randomize(MathHelper.TwoPi));

                    part.AddAnimator(new ParticleMovement(level, part, false, ve.X, ve.Y, Utility.Randomize(10), 0.12f));

                    part.AddAnimator(new FadeOutAndDestroy(level, part, 0.05f, 60, false));
                }
            }
            active = false;
        }
    }

    /// <summary>
    /// A blade hit on any part kills the whole arm through Arm.Kill.
    /// </summary>
    public class ArmPart : SpriteAnimator, IBladeKillable {

        private Arm arm;
        private Vector2 offset;
        private Vector2 velocity;
        public ArmPart(Level level, TextureSprite self, Arm arm) : base(level, self) {
            this.arm = arm;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
        }

        public void Stir() {
        }

        public void Kill() {
            this.arm.Kill();
        }
    }

    /// <summary>
    /// Sits on the arm's tip and lets a web tangle it. Until a web with a sister anchor is
    /// attached, pos follows the tip's collision center. Once attached, pos gets a damped spring
    /// pull and the arm is dragged by its tip.
    /// </summary>
    public class ArmWebPoint : SpriteAnimator, IWebAttachable {

		
		private Vector2 pos;
		private TwigWebAnchor _webAnchor;
        private RelativePositioner positioner;
        private Arm arm;
        private Vector2 velocity;
        private bool beingPulled;
        private int hangingTime;

		/// <summary>
		/// Registering in interactiveObjectList at construction makes the tip reachable by webs;
		/// TangleInWeb then hands over the anchor.
		/// </summary>
		public ArmWebPoint(Level level, TextureSprite self, Arm arm, RelativePositioner positioner) : base(level, self) {
            this.arm = arm;
            this.positioner = positioner;
            level.interactiveObjectList.Add(this);
        }

        /// <summary>
        /// Runs on the first pulled frame. It disables the arm, so Arm.Update stops placing parts
        /// and ticking its chain. It swaps in a VelocityChain over the same parts with the old
        /// MaxDistance, and puts dust at the base.
        /// </summary>
        private void StartPulling() {
            this.beingPulled = true;
            this.pos = _webAnchor.pos;
            this.arm.active = false;
            var maxDist = arm.chain.MaxDistance;
            this.arm.chain = new VelocityChain(arm.parts) {
                MaxDistance = maxDist,
            };
            var p = this.arm.parts[0];
            var dust = level.effects.CreateLandingDust(p.X, p.Y, p.Layer);
            if (dust != null) {
                dust.angle = p.angle + Geometry.Rad(90);
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active || this.arm.parts.Count == 0) { return; }
            var lastPart = arm.parts[arm.parts.Count-1];
            Vector2 moveForce = Vector2.Zero;
            if (_webAnchor != null && _webAnchor.SisterAnchor != null && _webAnchor.AttachedToSomething) {
                if (!beingPulled) {
                    StartPulling();
                }
                // The pull strength is the distance between the two anchors divided by 50. It is
                // aimed from pos toward the farthest point the arm can reach toward the sister
                // anchor. That reach is capped at MaxDistance × part count, 16 × 11 = 176 by
                // default.
                var dist = Geometry.PointDistance(_webAnchor.pos, _webAnchor.SisterAnchor.pos);
                var webDivisor = 50f;
                var firstPart = arm.parts[0];
                var armMax = this.arm.chain.MaxDistance * arm.parts.Count;
                var armDist = Geometry.PointDistance(firstPart.Pos, _webAnchor.SisterAnchor.pos);
                var farthestDist = Math.Min(armMax, armDist);
                var dir = Geometry.PointDirection(firstPart.Pos, _webAnchor.SisterAnchor.pos);
                var armFarthestPos = this.arm.parts[0].Pos + Geometry.ToVector(farthestDist, dir);
                var theTerminus = Geometry.PointDirection(this.pos, armFarthestPos);
                moveForce = moveForce + Geometry.ToVector(dist / webDivisor, theTerminus);

                 // Damping pushes against the velocity with a twentieth of its length, so the
                 // spring settles instead of swinging forever.
                 float momentumRemoval = 20f;
                moveForce = moveForce + Geometry.ToVector(velocity.Length()/momentumRemoval, Geometry.ToAngle(velocity) + Geometry.Rad(180));
                this.velocity += moveForce;
            } else {
                this.pos = parent.collisionRect.Center.AsVector2();
            }
            this.velocity = velocity.Clamp(8);
            this.pos += velocity;
            // hangingTime is never reset, so it counts every slow frame while webbed. After more
            // than 120 of them, the arm dies, the web is destroyed and this point stops updating.
            if (this._webAnchor != null && this._webAnchor.SisterAnchor != null && velocity.Length() < .5f) {
                hangingTime++;
                if (hangingTime > 120) {
                    this.arm.Kill();
                    this._webAnchor.webController.DestroyThisWeb();
                    active = false;
                }
            }
            // While pulled, the positioner's angle turns by up to 0.2 radians per frame toward the
            // first segment's direction, and this point ticks the swapped chain itself. The anchor
            // is then moved onto the tip, so the web stays attached to it.
            if (_webAnchor != null) {
                if (beingPulled) {
                    var target = MathHelper.WrapAngle(Geometry.PointDirection(arm.parts[0].Pos, arm.parts[1].Pos));
                    var origAngle = MathHelper.WrapAngle(positioner.OrigAngle);
                    MoveTowardTarget(target, origAngle, positioner, 0.2f);
                    arm.chain.Tick();
                }
                this._webAnchor.pos.X = lastPart.X;
                this._webAnchor.pos.Y = lastPart.Y;
            }
        }

        /// <summary>
        /// Wraps the angle difference into -180°..180° and steps by at most turnSpeed. Example: a
        /// target of 3.0 and a current angle of -3.0 give 6.0, which wraps to about -0.28, so the
        /// step is -0.2.
        /// </summary>
        private void MoveTowardTarget(float targetAngle, float currentAngle, RelativePositioner p, float turnSpeed) {
            float angleToTarget = targetAngle - currentAngle;
            if (angleToTarget < -Geometry.Rad(180)) {
                angleToTarget += Geometry.Rad(360);
            }
            if (angleToTarget > Geometry.Rad(180)) {
                angleToTarget -= Geometry.Rad(360);
            }
            if (Utility.Abs(angleToTarget) > turnSpeed) {
                float turnStep = turnSpeed;
                if (angleToTarget < 0f) {
                    turnStep = -turnSpeed;
                }
                p.OrigAngle += turnStep;
                return;
            }
            p.OrigAngle += angleToTarget;
        }

		public void TangleInWeb (TwigWebAnchor _webAnchor)
		{
			this._webAnchor = _webAnchor;
		}
		
		public bool Tangleable {
			get { return true; }
		}
	}

    /// <summary>
    /// Each frame, gives every arm group a fan of target angles from this sprite, pointing toward
    /// or away from the hero. It drops destroyed arms and counts destroyed shield arms as needing
    /// replacement.
    /// </summary>
    public class ArmPositioner : SpriteAnimator {

        private IMonsterArmBase monster;
        private int armsToReplace;

        public ArmPositioner(Level level, TextureSprite self, IMonsterArmBase monster) : base(level, self) {
            this.monster = monster;
            this.ShieldArms = new List<ShieldArm>();
            this.VineArms = new List<VineArm>();
            this.TopShootArms = new List<ShootArm>();
            this.BottomShootArms = new List<ShootArm>();
        }

        public List<ShieldArm> ShieldArms { get; set; }
        public List<VineArm> VineArms { get; set; }
        public List<ShootArm> TopShootArms { get; set; }
        public List<ShootArm> BottomShootArms { get; set; }
        public bool MissingShields {
            get { return armsToReplace > 0; }
        }
        
        public override void Update(Sprite parent) {
            base.Update(parent);
            UpdateShieldArms();
            UpdateVineArms();
            UpdateShootArms();
        }
        /// <summary>
        /// Each shield added this way pays back one of the counted missing arms.
        /// </summary>
        public void AddMissingShield(ShieldArm shield) {
            this.ShieldArms.Add(shield);
            this.armsToReplace--;
        }

        /// <summary>
        /// Fans arms over (n - 1) × angleDiff around targetAngle, using offsets t × span - span / 2
        /// with t = i / n. Example: 3 arms at 40° give a span of 80° and offsets of -40°, -13.3°
        /// and +13.3°. Destroyed arms get no angle but still count in n. They are removed after the
        /// loop so indices stay valid, and with replace true, each removal adds one to
        /// armsToReplace.
        /// </summary>
        private void SpreadAroundAngle<T>(float targetAngle, List<T> arms, float angleDiff, bool? replace = null) where T : Arm
        {
            var angs = Math.Max(0, arms.Count - 1);
            var startAngle = angs * angleDiff;
            var deadOnes = new List<T>();
            for (var i = 0; i < arms.Count; i++) {
                var arm = arms[i];
                if (!arm.Destroyed) {
                    var t = ((float)i / arms.Count);
                    var addAngle = t * startAngle;
                    addAngle -= (startAngle / 2f);
                    arm.TargetAngle = MathHelper.WrapAngle(targetAngle + addAngle);
                } else {
                    deadOnes.Add(arm);
                }
            }
            foreach (var dead in deadOnes) {
                arms.Remove(dead);
                if (replace != null && replace.Value) {
                    armsToReplace++;
                }
            }
        }

        /// <summary>
        /// Vine arms fan away from the hero. If the first vine arm's monster is not an arm monster,
        /// the extra 180° turns them back toward the hero.
        /// </summary>
        private void UpdateVineArms() {
            var angleSpread = Geometry.Rad(40);
            var hero = this.level.hero;
            var targetAngle = MathHelper.WrapAngle(Geometry.PointDirection(self.Position, hero.Position) + Geometry.Rad(180));
            var firstVineArm = VineArms.GetMaybe(0);
            if (firstVineArm) {
                var isArmMonster = firstVineArm.Value.Monster.IsArmMonster;
                if (!isArmMonster) {
                    targetAngle += new Deg(180).Rad;
                }
            }
            SpreadAroundAngle<VineArm>(targetAngle, this.VineArms, angleSpread);
        }
        /// <summary>
        /// Shield arms fan over 80° toward the hero. While any are missing, regrowth is queued on
        /// the monster every frame.
        /// </summary>
        private void UpdateShieldArms() {
            var hero = this.level.hero;
            var targetAngle = Geometry.PointDirection(self.Pos, hero.Pos);
            var angleSpread = Geometry.Rad(80);
            SpreadAroundAngle<ShieldArm>(targetAngle, this.ShieldArms, angleSpread, replace:true);
            if (armsToReplace > 0) {
                monster.QueueArmRegrowth();
            }
        }
        /// <summary>
        /// Top shooters fan at 90° to one side of the hero's direction and bottom shooters at 90°
        /// to the other.
        /// </summary>
        private void UpdateShootArms() {
            var hero = this.level.hero;
            var targetAngle = Geometry.PointDirection(self.Position, hero.Position);
            var angleSpread = Geometry.Rad(40);
            targetAngle += Geometry.Rad(90);
            SpreadAroundAngle<ShootArm>(targetAngle, this.TopShootArms, angleSpread);
            targetAngle -= Geometry.Rad(180);
            SpreadAroundAngle<ShootArm>(targetAngle, this.BottomShootArms, angleSpread);
        }
    }

    /// <summary>
    /// Chain whose parts fall under gravity and carry momentum, used once a webbed arm is pulled.
    /// Parts are built flexible or inflexible according to the flag, then linked with
    /// PointToPrevious.
    /// </summary>
    public class VelocityChain : ChainMovement {
        public VelocityChain(List<TextureSprite> sprites) : base(sprites) {
        }
        protected override void InitChainParts(IEnumerable<TextureSprite> sprites, bool inflexible = false) {
            base.elements = new List<ChainPart>();
            if (!inflexible) {
                foreach (TextureSprite self in sprites) {
                    var chainPart = new VelocityChainPart(level, self);
                    base.elements.Add(chainPart);
                }
            }
            else {
                foreach (TextureSprite self in sprites) {
                    var chainPart = new InflexibleChainPart(self);
                    base.elements.Add(chainPart);
                }
            }
            PointToPrevious();
        }

        public class VelocityChainPart : ChainPart {
            public VelocityChainPart(Level level, TextureSprite self) : base(level, self) {
            }

            /// <summary>
            /// After the base correction, the gap between the target spot by the previous part and
            /// the spot recorded in Update becomes the new velocity when it is longer than 0.5.
            /// This turns constraint corrections into momentum.
            /// </summary>
            public override void AdjustNext() {
                base.AdjustNext();
                var dir = cumulativePrevious + Previous.self.Pos;
                var dif = dir - this.before;
                if (dif.Length() > .5f) {
                    this.velocity = dif;
                }
            }

            public override void AdjustPrevious() {
                base.AdjustPrevious();
                var dir = cumulativePrevious + Previous.self.Pos;
                var dif = dir - this.before;
                if (dif.Length() > .5f) {
                    var vel = this.velocity;
                    var newVel = dif;
                    if (vel.X > 0) {
                        vel.X = Math.Max(vel.X, newVel.X);
                    }
                    if (vel.X < 0) {
                        vel.X = Math.Min(vel.X, newVel.X);
                    }
                    if (vel.Y > 0) {
                        vel.Y = Math.Max(vel.Y, newVel.Y);
                    }
                    if (vel.Y < 0) {
                        vel.Y = Math.Min(vel.Y, newVel.Y);
                    }
                }
            }
            /// <summary>
            /// Added to every part's velocity each frame, adding 0.16 per frame along positive Y.
            /// </summary>
            static Vector2 gravity = new Vector2(0, .16f);
            Vector2 before;
            Vector2 velocity;

            /// <summary>
            /// Drag removes a fifteenth of the velocity each frame before gravity is added, then
            /// the part moves. before is recorded relative to the previous part, or to the next one
            /// for the first part, for AdjustNext to compare against.
            /// </summary>
            public override void Update(Sprite parent) {
                var inertia = Geometry.ToVector(this.velocity.Length() / 15f, this.velocity.GetAngle() + Geometry.Rad(180));
                var fin = inertia + gravity;
                this.velocity += fin;
                self.SetPosition(self.Pos + velocity);
                if (Previous != null) {
                    this.before = this.cumulativePrevious + this.Previous.self.Pos;
                } else if (Next != null) {
                    this.before = this.cumulativeNext + this.Next.self.Pos;
                }
            }
        }
    }
}
