/*
 * Drives a two-hit statue boss that cycles through attacks inside a room rectangle until one of
 * the level's hazard blades knocks it down. Update does nothing while inactive. Otherwise it
 * dispatches on the current State, then every frame checks blade hits, refreshes the focus point,
 * applies horizontal momentum, counts down the white flash and decrements the timers, in that
 * order. The Action and ChaseAction setters hold all per-state setup and are the only places the
 * state fields change, and Action copies the previous state into lastState, which Idle reads to
 * pick the next attack. A blade hit sends the statue through a spinning arc to the room centre,
 * after which it either resumes the cycle or dies once health reaches zero.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BattleStatue : BaseEnemyMovement
    {
        /// <summary>
        /// Replace has no setup in the Action setter; Update performs the swap while the state is
        /// Replace. Dead has no per-frame handler, so after its setup only the shared per-frame
        /// steps run.
        /// </summary>
        private enum State
        {
            Idle,
            Chasing,
            GoToMiddle,
            Shocking,
            ShockPattern,

            Hit,
            Dead,
            Replace,
        }

        /// <summary>
        /// Sub-steps of Chasing: slide toward the hero, optionally wind up and jump, swing the
        /// blade, then hold the finished swing until landing.
        /// </summary>
        private enum ChaseState
        {
            Sliding,
            PrepareToJump,
            Jumping,
            Swinging,
            DoneSwinging
        }

        private State state;
        /// <summary>
        /// State before the latest Action assignment, even when the same state is assigned again;
        /// Idle uses it to pick the next attack and hit recovery uses it to resume.
        /// </summary>
        private State lastState;

        /// <summary>
        /// Keeps its last value after Chasing ends, and UpdateMomentum reads it in every state.
        /// </summary>
        private ChaseState chaseState;

        /// <summary>
        /// Taken from the sprite's first defined rectangle; the knockdown arc, its landing height
        /// and the GoToMiddle target all come from it.
        /// </summary>
        private Rectangle roomRect;

        private StatueHeadMovement headMove;

        /// <summary>
        /// The statue's own blade, registered in the level hazard list under spriteID plus "Blade"
        /// and shown only through Alpha; every Action assignment hides it.
        /// </summary>
        private TextureSprite blade;
        /// <summary>
        /// Filled from the level NPCs in LoadAdditionalContent; touching one that has not crashed
        /// is what damages the statue.
        /// </summary>
        private HazardBlade[] hazardBlades;
        private TextureSpriteAnimator anims;
        private Gravity gravity;
        private FocusPointMovement focusPoint;

        /// <summary>
        /// Sub-pixel remainder of horizontal movement carried between frames, because X is an
        /// integer.
        /// </summary>
        private float cumulativeMovement;

        /// <summary>
        /// Horizontal speed in pixels per frame; a positive value moves right, and UpdateMomentum
        /// decays it toward zero.
        /// </summary>
        private float momentum;

        /// <summary>
        /// Grounded flag from the previous DoneSwinging frame, so landing dust appears only on the
        /// first grounded frame.
        /// </summary>
        private bool landedLastStep;

        private int origX;
        private float moveRatio;
        /// <summary>
        /// Knockdown progress from 0 to 2 in steps of 0.02, about 100 frames; fallStart is where
        /// the hit happened.
        /// </summary>
        private float fallRatio;
        private Point fallStart;

        /// <summary>
        /// Frame counters that UpdateTimer brings down to zero; stateTimer bounds whole states (360
        /// frames of Chasing, the Idle pauses) and chaseTimer bounds chase sub-steps.
        /// </summary>
        private int stateTimer;
        private int chaseTimer;

        /// <summary>
        /// Fan waves fired since the last GoToMiddle; ShootLightning ends the lightning phase once
        /// this exceeds 2.
        /// </summary>
        private int lightningWaves;

        /// <summary>
        /// 0 while the blade is being raised and 1 during the swing; bladeRatio is the progress
        /// within the current step.
        /// </summary>
        private int bladeStep;
        private float bladeRatio;

        /// <summary>
        /// Frames left of the solid white shader flash.
        /// </summary>
        private int flashingDelay;

        private string deathEvent;

        /// <summary>
        /// Set when a slide starts and cleared on a landing in DoneSwinging or on a hit; while set,
        /// friction drops from 0.1 to 0.02 per frame.
        /// </summary>
        private bool dashing;

        private bool spinnable;

        /// <summary>
        /// args[0] names the event started on death, and it is registered with the level at once.
        /// The blade and the animator must exist before the final Action assignment, because the
        /// setter hides the blade and plays an animation. That assignment also leaves lastState as
        /// Idle, so the first decision is Chasing. The sprite needs at least one defined rectangle,
        /// and the statue stays inactive until something sets active.
        /// </summary>
        public BattleStatue(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.SetNewTexture(129, 120, "Levels\\Enemies\\spr_StatueIdle_129x120", "Levels\\Enemies\\sprStatue_part2");
            // A solid white fill, switched on only while flashingDelay is above zero.
            self.TexRenderer.shader = new Owlboy.Shaders.FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            self.TexRenderer.SetUseEffect(false);

            deathEvent = args[0];

            health = 2;

            LevelCreator.AddEvent(level, deathEvent);

            anims = new TextureSpriteAnimator(level, self, 19);
            anims.setAnimationDetails(0, 1, -1, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(1, 8, -1, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(2, 11, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(3, 12, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(4, 8, 1, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(5, 6, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(6, 5, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(7, 3, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(8, 1, 0, 0, 0f, -1, "", 0, null);
            anims.setAnimationDetails(9, 11, 0, 0, 0.06f, -1, "", 0, null);
            anims.setAnimationDetails(10, 7, -1, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(11, 11, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(12, 7, 0, 0, 0.13f, -1, "", 0, null);
            anims.setAnimationDetails(13, 5, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(14, 3, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(15, 11, 0, 0, 0.06f, -1, "", 0, null);
            anims.setAnimationDetails(16, 3, -1, 2, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(17, 12, 0, 0, 0.09f, 18, "", 0, null);
            anims.setAnimationDetails(18, 7, 0, 0, 0.09f, -1, "", 0, null);
            anims.active = true;
            self.AddAnimator(anims);

            gravity = MovementCreator.CreateGravityMovement(self, level);
            self.AddAnimator(gravity);

            self.collisionDefinition = new Rectangle(-15,-90, 30, 55);
            gravity.SetDetectors(self.collisionDefinition);
            self.SetOriginX(53);

            self.SendToFront = true;

            focusPoint = new FocusPointMovement(level.sprites, self, 1000, false, 50, 0.75f, true);

            blade = new TextureSprite(_spriteHandler, "Levels\\Enemies\\sprStatueBlade_71x38", 71, 38);
            blade.SpriteRenderer.loadTexture();
            blade.spriteID = self.spriteID + "Blade";
            blade.origin = new Vector2(self.Width, self.Height / 2f);
            blade.setOriginMiddle();
            blade.Alpha = 0;
            blade.zOrder = -100;
            level.spriteLayer.AddSprite(blade);
            level.hazardList.Add(blade.spriteID, blade);

            // A separate head sprite 102 pixels above the body, hidden at first and driven by
            // StatueHeadMovement through the body's animator; Dead pops it off.
            TextureSprite head = TextureSprite.CreateSprite(level, "Levels\\Enemies\\sprStatueHead_33x32", 33, 32, self.X, self.Y-102, null, true);
            head.setOriginMiddle();
            head.Alpha = 0;
            headMove = new StatueHeadMovement(level, head, anims);
            head.AddAnimator(headMove);

            roomRect = self.definedRectangles[0];

            Action = State.Idle;
            active = false;
        }

        /// <summary>
        /// Looks up the NPCs bldBattle1 and bldBattle2, which must both exist because
        /// CheckCollisions iterates this array on every active frame.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            hazardBlades = new HazardBlade[2];
            hazardBlades[0] = level.npcList["bldBattle1"].GetAnimator<HazardBlade>();
            hazardBlades[1] = level.npcList["bldBattle2"].GetAnimator<HazardBlade>();
        }

        /// <summary>
        /// Switches the origin between the centre plus 5 on Y (for spinning) and the bottom (for
        /// standing). Y shifts by the floored change in the origin so the sprite stays where it was
        /// on screen; for example, if the origin's Y falls by 55, Y falls by 55 too.
        /// </summary>
        public bool Spinnable {
            get {
                return spinnable;
            }
            set {
                spinnable = value;
                if (spinnable) {
                    float before = self.origin.Y;
                    self.setOriginMiddle();
                    self.AddOriginY(5);
                    float after = self.origin.Y;
                    float difference = before - after;
                    self.Y -= Utility.Floor(difference);
                } else {
                    float before = self.origin.Y;
                    self.setOriginBottom();
                    float after = self.origin.Y;
                    float difference = before - after;
                    self.Y -= Utility.Floor(difference);
                }
            }
        }

        /// <summary>
        /// Each state's setup runs here after lastState is recorded and the blade is hidden. Hit
        /// costs one health, turns off collisions, starts the spin and records where the fall
        /// begins. GoToMiddle freezes animation 1 on frame 4 and resets the wave count. Chasing
        /// starts a 360-frame chase with a slide. Dead pops the head off and starts the death
        /// event.
        /// </summary>
        private State Action
        {
            get {
                return state;
            }
            set {
                lastState = state;
                state = value;

                blade.Alpha = 0;

                switch(state) {
                    case State.Idle:
                        anims.PlayAnimation(0);
                        break;
                    case State.Hit:
                        dashing = false;
                        stateTimer = 120;
                        Spinnable = true;
                        fallRatio = 0;
                        anims.PlayAnimation(0);
                        gravity.IgnoreCollisions = true;
                        health--;
                        fallStart = new Point(self.X, self.Y);
                        break;
                    case State.GoToMiddle:
                        moveRatio = 0;
                        anims.setAnimation(1);
                        anims.active = false;
                        anims.CurrentFrame = 4; //sets origin to correct place 
                        momentum = 0;
                        origX = self.X;
                        lightningWaves = 0;
                        break;
                    case State.ShockPattern:
                        anims.PlayAnimation(9, true);
                        break;
                    case State.Shocking:
                        anims.PlayAnimation(9, true);
                        stateTimer = 30;
                        break;
                    case State.Chasing:
                        ChaseAction = ChaseState.Sliding;
                        stateTimer = 360;
                        chaseTimer = 60;
                        break;
                    case State.Dead:
                        anims.PlayAnimation(8);
                        headMove.PopHeadOff();
                        StartEvent(deathEvent);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sliding zeroes momentum so that Chase picks a fresh direction. PrepareToJump tints the
        /// statue red for 20 frames. Jumping sets the gravity force to minus the vertical gap to
        /// the hero divided by 20, capped at 8, so a 100-pixel gap gives 5 and a 200-pixel gap
        /// gives 8. Swinging restarts the blade from step 0, matched to the statue's facing.
        /// </summary>
        private ChaseState ChaseAction {
            get {
                return chaseState;
            }
            set {
                chaseState = value;
                switch(chaseState) {
                    case ChaseState.Sliding:
                        momentum = 0;
                        dashing = true;
                        blade.Alpha = 0;
                        anims.PlayAnimation(0);
                        break;
                    case ChaseState.PrepareToJump:
                        blade.Alpha = 0;
                        self.Tint = Color.Red;
                        chaseTimer = 20;
                        anims.PlayAnimation(0);
                        break;
                    case ChaseState.Jumping:
                        blade.Alpha = 1;
                        self.Tint = Color.White;
                        TextureSprite hero = level.hero;
                        int distance = Utility.Abs(hero.Y - self.Y);
                        float mom = distance / 20f;
                        mom = System.Math.Min(mom, 8);
                        level.effects.CreateLandingDust(self.X, self.Y - 20);
                        gravity.force = -mom;
                        break;
                    case ChaseState.Swinging:
                        anims.PlayAnimation(2, false);
                        blade.Alpha = 1;
                        bladeStep = 0;
                        bladeRatio = 0;
                        blade.flipped = (self.IsFlipped) ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                        break;
                    case ChaseState.DoneSwinging:
                        blade.Alpha = 1;
                        chaseTimer = 60;
                        break;
                }
            }
        }

        /// <summary>
        /// Only changes the state; the swap happens on the next active Update.
        /// </summary>
        public void ReplaceWithPilotableStatue()
        {
            Action = State.Replace;
        }

        /// <summary>
        /// Nothing runs while inactive, not even the timers or the focus point. The timers are
        /// decremented last, so a timer that reaches zero is acted on in the following frame.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!active) {
                return;
            }

            switch(Action) {
                case State.Idle:
                    MakeBadDecisions();
                    break;
                case State.Hit:
                    FallToMiddle();
                    break;
                case State.GoToMiddle:
                    GoToMiddle();
                    break;
                case State.ShockPattern:
                    LightningPattern();
                    break;
                case State.Shocking:
                    ShootLightning();
                    break;
                case State.Chasing:
                    Chase();
                    break;
                // Removes the blade from the layer and the hazard list, then detaches this
                // animator and hands the sprite to a new EnemyStatue that is killed quietly. The
                // remaining shared steps of this Update still run this frame.
                case State.Replace: {
                    blade.destroy();
                    level.spriteLayer.Remove(blade);
                    level.hazardList.Remove(blade.spriteID);
                    self.SpriteAnimators.Remove(this);
                    EnemyStatue statue = new EnemyStatue(level, self, new string[] { "" });
                    self.AddAnimator(statue);
                    statue.KillQuietly();
                    break;
                }
            }

            CheckCollisions();
            UpdateFocusPoint();
            UpdateMomentum();
            UpdateFlashing();
            UpdateTimer();
        }

        /// <summary>
        /// In the first half of fallRatio the statue eases up from the hit point to the room's top
        /// edge, and in the second half it eases down to 30 pixels above the bottom. Across the
        /// whole arc X moves linearly to the room centre while the angle grows 0.15 radians per
        /// frame. For example, at fallRatio 1.5 X is 75% of the way to the centre and Y is halfway
        /// through the drop.
        /// </summary>
        private void FallToMiddle() {
            if(fallRatio < 2) {
                self.angle += 0.15f;

                float halfRatio = fallRatio /2;
                float remainder = fallRatio % 1f;

                int xPos = (int)Tween.ByFunction(fallStart.X, roomRect.Center.X, halfRatio, Tween.LinearTween);
                self.X = xPos;
                if(fallRatio < 1) {
                    int yPos = (int)Tween.ByFunction(fallStart.Y, roomRect.Top, remainder, Tween.EaseOutSine);
                    self.Y = yPos;
                } else {
                    int yPos = (int)Tween.ByFunction(roomRect.Top, roomRect.Bottom-30, remainder, Tween.EaseInSine);
                    self.Y = yPos;
                }

                fallRatio += 0.02f;
                // At the end of the arc collisions return and the upright origin is restored; a
                // survivor plays animation 4, otherwise the statue dies.
                if(fallRatio > 2) {
                    HurtEffect();
                    gravity.IgnoreCollisions = false;
                    self.angle = 0;
                    Spinnable = false;
                    if(health > 0) {
                        anims.PlayAnimation(4, true);
                    } else {
                        Action = State.Dead;
                    }
                }
            } else {
                // After landing, animation 4 and then 7 must play out before the cycle resumes.
                if(anims.AnimationFinished) {
                    if(anims.CurrentAnimation == 4) {
                        anims.PlayAnimation(7);
                    } else if(anims.CurrentAnimation == 7) {
                        // Assigning lastState first makes the Idle assignment leave lastState as
                        // the state the hit interrupted, so MakeBadDecisions continues from there;
                        // that state's setup also runs once in between. For example, a hit during
                        // Chasing goes Hit, Chasing, Idle, and after 60 frames it picks
                        // GoToMiddle.
                        Action = lastState;
                        stateTimer = 60;
                        Action = State.Idle;
                    }
                }
            }

        }

        /// <summary>
        /// Keeps the white shader on for exactly as long as flashingDelay stays above zero.
        /// </summary>
        private void UpdateFlashing() {
            if(flashingDelay > 0) {
                flashingDelay--;
            }
            self.TexRenderer.SetUseEffect(flashingDelay > 0);
        }

        private void UpdateFocusPoint() {
            focusPoint.ActivateAndFocus();
            focusPoint.Tick();
        }

        private void CheckCollisions() {
            // Ignored while already in Hit or Dead, so one fall cannot be hit again.
            if(Action != State.Hit && Action != State.Dead) {
                // A hit is a 40-pixel circle at an uncrashed blade's position overlapping the
                // statue's rectangle. Hit is set before the blade reactions, so the Hit setup runs
                // first, and only the first matching blade counts.
                foreach(HazardBlade blade in hazardBlades) {
                    TextureSprite bladeTex = blade.self;
                    if(!blade.Crashed && GamedevUtility.Geometry.CircleCollision(bladeTex.X, bladeTex.Y, 40, self.collisionRect)) {
                        Action = State.Hit;
                        blade.Crash();
                        blade.ShouldBeReset = false; //so it won't reset
                        GetHitByBlade(bladeTex);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses momentum and facing so the statue recoils. Its 10-frame flash replaces the 7
        /// set by HurtEffect, and animation 4 replaces the one the Hit setter started.
        /// </summary>
        private void GetHitByBlade(TextureSprite theBlade) {
            momentum = -momentum;
            self.IsFlipped = !self.IsFlipped;
            HurtEffect(theBlade);
            flashingDelay = 10;
            anims.PlayAnimation(4);
        }

        /// <summary>
        /// When a blade is given, pixel particles fly from the statue directly away from it; the
        /// four steam puffs go in random directions. This is called without a blade when the
        /// knockdown lands.
        /// </summary>
        private void HurtEffect(TextureSprite theBlade = null) {
            SetShakeAmount(3, 0);
            AudioManager.PlaySound("battleStatueHurt", "sndHit");
            flashingDelay = 7;

            List<Color> colors = new List<Color> { Color.White };
            if(theBlade != null) {
                float direction = GamedevUtility.Geometry.PointDirection(self.Position, theBlade.Position);
                CreatePixelParticle(self.X, self.Y - 32, direction + 180.ToRadians(), 35, 8, 8, colors);
            }
            for(int i = 0; i < 4; i++) {
                CreateHitSteamEffect(self.X, self.Y - 32, Utility.Randomize(MathHelper.TwoPi), 180, 2, 8);
            }
        }

        /// <summary>
        /// A step of 0.08 × 50 / distance makes moveRatio reach 1 after about distance / 4 frames,
        /// so the eased slide averages about 4 pixels per frame whatever the start; 200 pixels
        /// gives a step of 0.02 and 50 frames. At zero distance the factor is infinite and the move
        /// ends on the first frame.
        /// </summary>
        private void GoToMiddle() {
            int middle = (roomRect.Right - roomRect.Left) / 2 + roomRect.Left;
            int distance = Utility.Abs(origX - middle);
            float factor = 50f / distance;
            self.IsFlipped = origX > middle;
            moveRatio += 0.08f * factor;

            self.X = Utility.Floor(Tween.ByFunction(origX, middle, moveRatio, Tween.EaseOutSine));
            if(moveRatio >= 1) {
                Action = State.ShockPattern;
            }
        }

        /// <summary>
        /// Fires once per pass of animation 9, on the first frame that shows frame 8. It launches
        /// eight sparks 100 pixels above the statue at angles from 180° to 360° in steps of 180/7
        /// (about 25.7°), with speed 2 and damage 35. When the animation ends it counts the wave
        /// and goes Idle, where MakeBadDecisions then picks Shocking.
        /// </summary>
        private void LightningPattern() {
            bool shouldShoot = (anims.CurrentFrame == 8 && anims.LastFrame != 8);
            
            if(shouldShoot) {
                for(int i = 0; i < 8; i++) {
                    int yOffset = -100;

                    TextureSprite spark = TextureSprite.CreateSprite("Bullets\\sprLightningBall_36x36_strip9", 36, 36, self.X, self.Y + yOffset, "frontLayer", level);
                    spark.setOriginMiddle();
                    spark.CreateAnimations(level, 1, true, null);
                    spark.DefineAnimation(9, -1, 0, 0.06f, -1, "", null);

                    float angle = i / 7f;
                    float direction = Geometry.Rad(180);
                    direction += Geometry.Rad(180) * angle;
                    var move = new GameMovements.ParticleMovements.NextGenBulletMovement(level, spark) {
                        Angle = direction,
                        Speed = 2f,
                        Damage = 35,
                        HurtDistance = 10,
                        HurtsPlayer = true,
                    };
                    spark.AddAnimator(move);
                    spark.AddAnimator(new DeleteOffScreen(level, spark));
                }
            }
            if(anims.AnimationFinished) {
                lightningWaves++;
                Action = State.Idle;
            }
        }

        private void Chase() {
            TextureSprite hero = level.hero;

            switch(ChaseAction) {
                case ChaseState.Sliding:
                    // Near-zero momentum means a new slide, which sets off toward the hero at 5
                    // pixels per frame.
                    if(Utility.IsCloseTo(momentum, 0)) {
                        momentum = (self.X > hero.X) ? -5 : 5;
                    } else {
                        momentum = Utility.Round(momentum);
                    }
                    int distY = Utility.Abs(hero.Y - self.Y);
                    int distX = Utility.Abs(hero.X - self.X);
                    // Jumps when the horizontal gap is less than 1.6 times the vertical gap: 100
                    // pixels apart vertically and 120 horizontally gives a threshold of 160, so
                    // the statue jumps. Otherwise it swings from the ground once within 150
                    // pixels.
                    int distThreshold = (int)(distY * 1.6f);
                    if(distX < distThreshold) {
                        ChaseAction = ChaseState.PrepareToJump;
                    } else if(distX < 150) {
                        ChaseAction = ChaseState.Swinging;
                    }
                    break;
                case ChaseState.PrepareToJump:
                    if(chaseTimer == 0) {
                        ChaseAction = ChaseState.Jumping;
                    }
                    break;
                case ChaseState.Jumping:
                    // chaseTimer is already zero on entry from PrepareToJump, so the swing starts
                    // the frame after take-off.
                    if(chaseTimer == 0) {
                        ChaseAction = ChaseState.Swinging;
                    }
                    break;
                case ChaseState.Swinging:
                    SwingBlade();
                    break;
                case ChaseState.DoneSwinging:
                    // Holds the blade at the end of the swing (the bounce curve at ratio 1) until
                    // the statue is grounded and 60 frames have passed since the swing ended. The
                    // chase then slides again, or ends in a 60-frame Idle once the 360-frame
                    // stateTimer has run out.
                    bool flipped = self.IsFlipped;
                    int angleOffset = 1;
                    float start = (flipped) ? Geometry.Rad(180) + Geometry.Rad(135) : -Geometry.Rad(135);
                    float unitAngle = Tween.ByFunction(0, 1, angleOffset, new BounceOut(0.7f, 0.95f));
                    float moveLength = (flipped) ? -Geometry.Rad(160) : Geometry.Rad(160);
                    float length = start + (unitAngle * moveLength);
                    Vector2 swingPos = Geometry.ToVector(40, length);
                    blade.SetPosition(self.Center.AsVector2() + swingPos);
                    blade.angle = length;
                    bool landedThisStep = gravity.CheckBottom(self);
					if(landedThisStep) {
						if(dashing) {
							dashing = false;
						}
						if (!landedLastStep) {
							//landed this step, but not last step
							level.effects.CreateLandingDust(self.X, self.Y - 20);
						}
						if(chaseTimer == 0) {
							if (stateTimer == 0) {
								Action = State.Idle;
								stateTimer = 60;
							} else {
								ChaseAction = ChaseState.Sliding;
							}
						}
					}
                    landedLastStep = landedThisStep;
                    break;
            }
        }

        /// <summary>
        /// Step 0 raises the blade 135° over about 20 frames with ease-out, from 0 to -135° when
        /// unflipped or from 180° to 315° when flipped. Reaching the end flashes the statue, pushes
        /// it forward at 4 or more and starts step 1. Step 1 sweeps 160° back on a bounce curve
        /// over 20 frames and then enters DoneSwinging. The blade sits 40 pixels from the statue's
        /// centre along its angle.
        /// </summary>
        protected virtual void SwingBlade() {
            bool flipped = self.IsFlipped;
            if(flipped) {
                blade.flipped = SpriteEffects.FlipHorizontally;
            } else {
                blade.flipped = SpriteEffects.None;
            }

            int step = bladeStep;
            switch(step) {
                case 0://pre-swing
                    anims.setAnimationSpeed(anims.CurrentAnimation, 0.06f);
                    bladeRatio += 0.05f;
                    float unitAngle = Tween.ByFunction(0, 1, bladeRatio, Tween.EaseOutSine);
                    float length = flipped ? Geometry.Rad(180) + (unitAngle * Geometry.Rad(135)) :
                        -unitAngle * Geometry.Rad(135);
                    Vector2 swingPos = Geometry.ToVector(40, length);
                    blade.angle = length;
                    // The flipped check stops at 313° rather than 315°.
                    bool bladeOnUppermostReached = (flipped && blade.angle >= Geometry.Rad(180) + Geometry.Rad(133));
                    bool bladeOnLowestReached = (!flipped && blade.angle <= -Geometry.Rad(135));
                    if(bladeOnLowestReached || bladeOnUppermostReached) {
                        flashingDelay = 6;
                        bladeStep = 1;
                        bladeRatio = 0;
                        GiveMomentum(4, flipped);
                        CreateTakeOffCloud();
                    }
                    blade.SetPosition(self.Center.AsVector2() + swingPos);
                    break;
                case 1:
                    anims.setAnimationSpeed(anims.CurrentAnimation, 0.08f);
                    float start = (flipped) ? Geometry.Rad(180) + Geometry.Rad(135) : -Geometry.Rad(135);
                    float unitPiece = Tween.ByFunction(0, 1, bladeRatio, new BounceOut(0.7f, 0.95f));
                    float totalLength = (flipped) ? -Geometry.Rad(160) : Geometry.Rad(160);
                    float bladeAngle = start + (unitPiece * totalLength);
                    Vector2 bladePos = Geometry.ToVector(40, bladeAngle);
                    blade.angle = bladeAngle;
                    // Damage applies only in the first 0.7 of the swing, before the bounce.
                    if(bladeRatio < 0.7f) {
                        CheckBladeDamage();
                    }
                    blade.SetPosition(self.Center.AsVector2() + bladePos);

                    // Holds on the frame whose next step would pass 0.7, so the spark burst spawns
                    // once, where the damaging part ends.
                    if(bladeRatio < 0.7f && bladeRatio + 0.05f > 0.7f) {
                        //about to finish swing, spawn effect
                        float floor = (flipped) ? Geometry.Rad(205) : -Geometry.Rad(25);
                        float angle = (flipped) ? Geometry.Rad(40) : -Geometry.Rad(40);
                        List<Color> colors = new List<Color> { new Color(255, 255, 255), new Color(255, 255, 100) };
                        level.effects.CreatePixelParticleEffect(blade.CenterX, blade.CenterY, 10, floor, angle, 0, colors,
                            2, 4, 0.025f, 0.025f, 0.05f, 0, 1, 0);
                    }
                    bladeRatio += 0.05f;
                    if(bladeRatio >= 1) {
                        ChaseAction = ChaseState.DoneSwinging;
                    }
                    break;
            }
        }

        /// <summary>
        /// Whenever animation 9 enters frame 8, fires one spark from 100 pixels above the statue
        /// straight at the centre of the hero's collision rectangle, faster (5) and weaker (10)
        /// than the fan. The state is left only after the animation has finished and the 30-frame
        /// stateTimer has run out. It returns to ShockPattern until three fan waves have been
        /// fired, then goes Idle, from which Chasing follows.
        /// </summary>
        private void ShootLightning() {
            bool shouldShoot = (anims.CurrentFrame == 8 && anims.LastFrame != 8);

            if(shouldShoot) {

                int yOffset = -100;
                TextureSprite spark = TextureSprite.CreateSprite("Bullets\\sprLightningBall_36x36_strip9", 36, 36, self.X, self.Y + yOffset, "frontLayer", level);
                spark.setOriginMiddle();
                spark.CreateAnimations(level, 1, true, null);
                spark.DefineAnimation(9, -1, 0, 0.06f, -1, "", null);

                Point heroPos = level.hero.collisionRect.Center;
                float direction = Geometry.PointDirection(spark.X, spark.Y, heroPos.X, heroPos.Y);
                var move = new GameMovements.ParticleMovements.NextGenBulletMovement(level, spark) {
                    Angle = direction,
                    Speed = 5f,
                    Damage = 10,
                    HurtDistance = 10,
                    HurtsPlayer = true,
                };
                spark.AddAnimator(move);
                spark.AddAnimator(new DeleteOffScreen(level, spark));
            }

            if(anims.AnimationFinished) {
                if(stateTimer == 0) {
                    if(lightningWaves > 2) {
                        Action = State.Idle;
                    } else {
                        Action = State.ShockPattern;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only once stateTimer is zero and chooses from lastState: Idle and Shocking lead to
        /// Chasing, Chasing to GoToMiddle, and GoToMiddle and ShockPattern to the next lightning
        /// step. Any other last state leaves the statue Idle. GoToMiddle reaches here only through
        /// hit recovery, when the knockdown has already put the statue at the room centre.
        /// </summary>
        private void MakeBadDecisions() {
            if(stateTimer == 0) {
                switch(lastState) {
                    case State.Idle:
                        Action = State.Chasing;
                        return; 
                    case State.Chasing:
                        Action = State.GoToMiddle;
                        return;
                    case State.GoToMiddle:
                        Action = State.ShockPattern;
                        return; 
                    case State.ShockPattern:
                        Action = State.Shocking;
                        return;
                    case State.Shocking:
                        Action = State.Chasing;
                        return;
                    default:
                      return;
                }
            }
        }

        /// <summary>
        /// Skipped while the hero's flashingDelay is non-zero, so one swing cannot hurt again
        /// during that window; the damage is 25.
        /// </summary>
        private void CheckBladeDamage() {
            if(blade.RealDestRect.Intersects(level.hero.collisionRect)) {
                if(level.heroMove.flashingDelay == 0) {
                    level.heroMove.HurtPlayer(25, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
                }
            }
        }

        /// <summary>
        /// Keeps the larger of the current speed and force but points it in the facing direction;
        /// momentum -6 with force 4 while unflipped becomes +6.
        /// </summary>
        protected void GiveMomentum(float force, bool flipped) {
            if(Utility.Abs(momentum) > Utility.Abs(force)) {
                force = Utility.Abs(momentum);
            }
            momentum = (flipped) ? -force : force;
        }

        /// <summary>
        /// A one-shot dust cloud at the statue's feet, facing the same way as the statue.
        /// </summary>
        protected void CreateTakeOffCloud() {
            TextureSprite cloud = TextureSprite.CreateSprite("Effects\\sprTakeOffCloud_64x64_strip6", 64, 64,
                self.X, self.Y - 12, "aboveLayer", level);
            cloud.setOriginBottom();
            cloud.IsFlipped = self.IsFlipped;
            cloud.AddAnimator(new LightweightAnimator(level, cloud, 6, 0.09f, true, true));
        }

        /// <summary>
        /// Skipped entirely during the jump wind-up, so momentum neither moves the statue nor
        /// decays. X moves only by the whole part of cumulativeMovement and the fraction is kept; a
        /// carry of 0.6 plus momentum 1.5 moves 2 pixels and keeps 0.1.
        /// </summary>
        private void UpdateMomentum() {
            if(ChaseAction == ChaseState.PrepareToJump) {
                //do nothing while winding up jump
                return;
            }
            if(!Utility.IsCloseTo(momentum, 0)) {
                if(momentum > 0) {
                    self.flipped = SpriteEffects.None;
                    // There is no movement while the statue is already touching a wall on that
                    // side, but friction below still applies.
                    if(!level.col.CheckRight(self, gravity)) {
                        cumulativeMovement += momentum;
                        int change = (int)cumulativeMovement;
                        self.X += change;
                        cumulativeMovement -= change;
                        // A step that ends in a wall is undone, and the accumulator returns to its
                        // value from before this frame.
                        if(level.col.CheckRight(self, gravity)) {
                            cumulativeMovement += change;
                            self.X -= change;
                            cumulativeMovement -= momentum;
                        }
                    }
                } else {
                    self.flipped = SpriteEffects.FlipHorizontally;
                    if(!level.col.CheckLeft(self, gravity)) {
                        cumulativeMovement += momentum;
                        int change = (int)cumulativeMovement;
                        self.X += change;
                        cumulativeMovement -= change;
                        if(level.col.CheckLeft(self, gravity)) {
                            cumulativeMovement += change;
                            self.X -= change;
                            cumulativeMovement -= momentum;
                        }
                    }
                }

                // The lower dash friction keeps a slide going much longer than other movement.
                if(dashing) {
                    momentum = Utility.StepTowards(momentum, 0.02f);
                } else {
                    momentum = Utility.StepTowards(momentum, 0.1f);
                }
            }
        }

        /// <summary>
        /// The counters stop at zero, so a state waiting for zero stays ready until it changes.
        /// </summary>
        private void UpdateTimer() {
            if(chaseTimer > 0) {
                chaseTimer--;
            }
            if(stateTimer > 0) {
                stateTimer--;
            }
        }
    }
}
