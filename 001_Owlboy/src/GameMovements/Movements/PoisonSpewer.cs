/*
 * Swinging poison nozzle. The constructor builds a pointer sprite carrying a PoisonHole emitter
 * and a shaker, and registers the spewer with the level's interactors. Activate and Deactivate set
 * a new target angle and restart the eased aim from the current angle. Update steps the aim and
 * shakes on arrival; at the active angle it waits 120 frames, then starts the spew. Every time the
 * pointer animation moves to frame 1, a 12-particle burst is added.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements {
    public class PoisonSpewer : SpriteAnimator {
        readonly TextureSprite handle;
        readonly TextureSprite sprPointer;
        readonly PoisonHole poisonHole;

        readonly Rad activeAngle;
        readonly Rad inactiveAngle;
        Rad origAngle;
        Rad targetAngle;

        public Rad Angle {
            // The angle lives in the PoisonHole, which uses it for every particle it emits.
            get => poisonHole.Angle;
            set => poisonHole.Angle = value;
        }

        ShakerMovement pointerShake;
        
        float aimFactor = 1f;
        int spewDelay;
        
        public PoisonSpewer(Level level, TextureSprite self, Arguments args) : base(level, self) {

            // Angles come from named arguments in degrees, defaulting to -90 when inactive and 180
            // when active.
            int inactiveDegrees = args.GetMaybe<int>("inactiveAngle").OrElse(-90);
            int activeDegrees = args.GetMaybe<int>("activeAngle").OrElse(180);
            inactiveAngle = Rad.FromDeg(inactiveDegrees);
            activeAngle = Rad.FromDeg(activeDegrees);

            // The pointer sits 40 pixels from the body, along the body's angle minus 90 degrees.
            Vector2 pointerPos = self.Pos + Geometry.ToVector(40, self.angle - Geometry.Rad(90));
            sprPointer = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\Pipes\\sprPointer_81x70", 81, 70, pointerPos, self.Layer);
            sprPointer.origin = new Vector2(20, 37);
            sprPointer.CreateAnimations(level, 3);
            sprPointer.DefineAnimation(8, -1, 0, 0.09f, -1, "spewPoison");
            sprPointer.DefineAnimation(8, -1, 0, 0.06f, -1, "spewFlame");
            sprPointer.DefineAnimation(8, -1, 0, 0.06f, -1, "spew");

            // The pointer animation starts paused. Update unpauses it when spewing begins, and
            // Deactivate pauses it again.
            sprPointer.Animator.active = false;
            sprPointer.Animator.setAnimation("spew", false);
            sprPointer.zOrder = Int32.MaxValue;

            poisonHole = new PoisonHole(level, sprPointer);
            // The emitter starts off; only StartSpew turns it on and Deactivate turns it off.
            poisonHole.active = false;
            sprPointer.AddAnimator(poisonHole);
            
            pointerShake = new ShakerMovement(level, sprPointer);
            sprPointer.AddAnimator(pointerShake);

            self.CreateAnimations(level, 3);
            self.DefineAnimation(4, 0,0,0.06f);
            self.DefineAnimation(4, 0,0,0.06f);
            self.DefineAnimation(4, 0,0,0.06f);

            // aimFactor starts at 1, so the nozzle rests at the inactive angle until Activate or
            // Deactivate restarts the swing.
            targetAngle = inactiveAngle;
            Angle = targetAngle;
            poisonHole.Angle = Angle;
            sprPointer.angle = Angle;

            level.AddToInteractors(this);
        }

        public void Activate(){
            
            // Resetting aimFactor to 0 makes Update ease from origAngle toward targetAngle again.
            aimFactor = 0;
            origAngle = Angle;
            targetAngle = activeAngle;
        }

        public void Deactivate() {
            // Clearing spewDelay cancels a spew that was scheduled but has not started yet.
            spewDelay = 0;
            aimFactor = 0;
            origAngle = Angle;
            targetAngle = inactiveAngle;
            
            sprPointer.Animator.setAnimation("spew", true);
            sprPointer.Animator.active = false;
            poisonHole.active = false;
        }



        public override void Update(Sprite parent) {
            base.Update(parent);

            if(active == false){
                return;
            }

            if (aimFactor < 1) {
                // aimFactor grows by 0.02 per frame, so a full swing takes 50 frames of ease-out
                // sine.
                aimFactor = Utility.StepTowards(aimFactor, 0.02f, 1);
                Angle = Tween.ByFunction(origAngle, targetAngle, aimFactor, Tween.EaseOutSine);
                if (aimFactor >= 1f) {
                    pointerShake.SetShakeAmount(2, 2, true);
                    AudioManager.PlaySound("PoisonSpewerReachedTarget", "crush");

                    // Only arrival at the active angle schedules a spew; arriving at the inactive
                    // angle just shakes and plays the sound.
                    if (Angle.CloseTo(activeAngle, .1f)) {
                        spewDelay = 120;
                    }
                }
                else {
                    // During the swing the pointer jitters 1 pixel in a random direction, and a
                    // sound plays every 7 ticks with aimFactor passed in.
                    sprPointer.Offset = Geometry.ToVector(1, Geometry.Rad(Utility.Randomize(360)));
                    if (level.ticks % 7 == 0) {
                        AudioManager.PlaySoundPitched("PoisonSpewerAim", "crushSmall", aimFactor, -3f);
                    }
                }
                sprPointer.angle = Angle;
            }

            if (spewDelay > 0){
                spewDelay--;
                if (spewDelay <= 0){
                    sprPointer.Animator.setAnimation("spew", true);
                    sprPointer.Animator.active = true;
                    poisonHole.StartSpew();
                }
            }

            // Each time the pointer animation changes to frame 1, the pointer shakes and a
            // 12-particle fan is added.
            if (sprPointer.Animator.active && sprPointer.Animator.ChangedFrameTo(1)) {
                pointerShake.SetShakeAmount(0, 2, true);
                poisonHole.CreateSpewSpread(12);                
            }
        }

        /// <summary>
        /// Emitter on the pointer sprite. Once started, it keeps its sprite rotated to Angle and,
        /// every 3 frames, shoots one 6-speed particle 60 pixels out along Angle. Bursts spread
        /// slower particles evenly across a 90-degree fan 55 pixels out.
        /// </summary>
        class PoisonHole : SpriteAnimator {
            readonly Pool<ReuseSprite> poisonSmokes;

            public Rad Angle;
            int timer;


            public PoisonHole(Level level, TextureSprite self) : base(level, self){
                poisonSmokes = level.sharedPools.Get("poisonSmokes", 50, level.effects.PremakePoisonSmoke);
            }

            public void StartSpew() {
                active = true;
                timer = 3;
                CreateSpewSpread(16);
                if(self.IsInsideView(level)){
                    AudioManager.PlaySound("poisonSpewStart", "gasCannonStart");
                }
            }
            public void CreateSpewSpread(int number){
                Vector2 holePos = Geometry.ToVector(55f, Angle);
                
                for (int i = 0; i < number; i++) {
                    // Fan example with number 4: offsets are -45, -22.5, 0 and 22.5 degrees. The
                    // +45 end is never reached because i/number stays below 1.
                    float mod = -45f + (90f * ((float)i / number));
                    CreatePoisonParticle(self.Pos + holePos, 1 + Utility.Randomize(2f), Angle + Rad.FromDeg(mod));
                }
            }

            public override void Update(Sprite parent) {
                base.Update(parent);

                if(active == false){
                    return;
                }

                self.angle = Angle;

                timer--;
                if(timer <= 0){
                    Vector2 holePos = Geometry.ToVector(60f, Angle);
                    // Each steady particle is given a small random angle from Rad.Between around
                    // Angle.
                    CreatePoisonParticle(self.Pos + holePos, 6f, Angle + Rad.Between(-.2f, .2f));
                    timer = 3;
                }
            }

            void CreatePoisonParticle(Vector2 pos, float speed, Rad angle){   
                Option<ReuseSprite> newSprite = poisonSmokes.PlaceParticle(pos, self.Layer);
                // An empty Option means the pool had no sprite to give, and this particle is
                // skipped.
                if(newSprite.HasValue) {
                    GiveVelocity(newSprite.Value, speed, angle);
                }
            }

            void GiveVelocity(ReuseSprite sprite, float speed, Rad angle){
                PoisonSmoke poison = sprite.MustGetAnimator<PoisonSmoke>();
                poison.SetVelocity(speed, angle);
            }
        }

    }
}
