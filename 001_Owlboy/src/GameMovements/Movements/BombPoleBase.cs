/*
 * Shared state machine for bomb poles. A pole starts hidden in Idle. When the hero touches its
 * first defined rectangle it switches to Rotating, easing from its placed angle to the target
 * angle while fading in. It then switches to Speeding, where subclasses move it through
 * UpdateSpeed and a hero collision calls Explode. Unnamed arguments give, in order: the target
 * angle in degrees, the target speed, the value stored in nr, an optional start event and an
 * optional per-step factor.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public abstract class BombPoleBase : SpriteAnimator {

        protected PoleState state;
        protected ShakerMovement shakeMove;
        protected float speedFactor;
        protected float factorPerStep;
        protected float targetSpeed;
        protected int nr;
        protected float angleFactor;
        protected float startAngle, targetAngle;
        private string eventOnStart;

        public BombPoleBase(Level level, TextureSprite self, Arguments args) : base(level, self) {
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            // Poles start invisible and fade in by 0.1 per frame while rotating.
            self.Alpha = 0;

            var arg = args.UnnamedArgs;
            startAngle = self.angle;
            // Arguments 0 to 2 must be present, otherwise indexing the argument array throws.
            targetAngle = Geometry.Rad(GamedevUtility.Parse.AsFloat(arg[0]));
            targetSpeed = GamedevUtility.Parse.AsFloat(arg[1]);
            nr = GamedevUtility.Parse.AsInt(arg[2]);
            if(arg.Length > 3){
                eventOnStart = arg[3];
                // The start event is registered now but only started when the hero first triggers
                // the pole.
                AddEvent(eventOnStart);
            }
            
            // Default value BombPole adds to its speed factor each frame; at 0.005, a rise from 0
            // to 1 takes 200 frames.
            factorPerStep = 0.005f;
            if(arg.Length > 4){
                factorPerStep = GamedevUtility.Parse.AsFloat(arg[4]);
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            switch (state) {
                case PoleState.Idle:
                    // definedRectangles[0] is the trigger zone. GetVolume returns exactly -96 only
                    // at 1000 pixels or more from the camera, so the sound is skipped there.
                    if (level.hero.collisionRect.Intersects(self.definedRectangles[0])) {
                        state = PoleState.Rotating;
                        float vol = GetVolume(4f);
                        if(vol > -96f){
                            AudioManager.PlaySound("bombPoleRotate", "jumpHard", vol);
                        }
                        if (Utility.IsNotNull(eventOnStart)) {
                            StartEvent(eventOnStart);
                        }
                    }
                    break;
                case PoleState.Rotating:
                    // angleFactor rises by 0.05 per frame, so the swing takes about 20 frames.
                    // Snapping to targetAngle afterwards removes float drift from the summed
                    // steps.
                    if (angleFactor < 1) {
                        angleFactor += 0.05f;
                        self.angle = Tween.ByFunction(startAngle, targetAngle, angleFactor, Tween.EaseOutSine);
                        if (self.Alpha < 1f){
                            self.Alpha += 0.1f;
                        }
                        if (angleFactor >= 1) {
                            angleFactor = 1;
                            self.angle = targetAngle;
                            shakeMove.SetShake(3, 3);
                            state = PoleState.Speeding;

                            float vol = GetVolume(4f);
                            if(vol > -96f){
                                AudioManager.PlaySound("bombPoleSpeeding", "sndEnemyDeath", vol);
                            }
                        }
                    }
                    // UpdateSpeed already runs during the swing, so movement can begin before the
                    // pole reaches its target angle.
                    UpdateSpeed();
                    break;
                case PoleState.Speeding:
                    UpdateSpeed();
                    // Two fixed collision boxes are used: one for an angle near 0 and one for an
                    // angle near pi, offset to opposite sides. At other angles the existing box is
                    // kept.
                    if(Utility.IsCloseTo(self.angle, 0)){
                        self.SetCollisionDefinition(-8, 40, 16, 100);
                    }
                    else if(GamedevUtility.Parse.AsRad(self.angle).CloseTo(Rad.Pi, 0.1f)){
                        self.SetCollisionDefinition(-8, -140, 16, 100);
                    }
                    if(level.hero.collisionRect.Intersects(self.collisionRect)){
                        Explode();
                    }
                    break;
            }
        }

        /// <summary>
        /// Shakes the camera and plays the blast sound. Places a cloud, hit lines and ten small
        /// explosions at random angles around the sprite center. Hurts the hero for 100 if it is
        /// within 100 pixels of that center, then destroys the sprite.
        /// </summary>
        protected void Explode(){
            level.cam.SetWildShake(12, 0.25f, 3);
            AudioManager.PlaySound("bombPoleExplode", "sndExplosionSmall");

            Vector2 explPos = Utility.AsVector2(self.RealDestRect.Center);
            level.effects.CreateExplosionCloud(explPos, self.Layer);
            level.effects.CreateHitLines(explPos.X, explPos.Y, 4);

            for (int i = 0; i < 10; i++) {
                Vector2 ray = explPos + Geometry.ToVector(32 + Utility.Randomize(16f), Geometry.Rad(Utility.Randomize(360f)));
                level.effects.CreateSmallExplosion(ray, self.Layer);
            }
            float distance = Geometry.PointDistance(explPos, level.hero.Pos);
            if (distance < 100f) {
                level.heroMove.HurtPlayer(100, true, false, true, 30, self, 30, 0, 0, 0);
            }
            self.destroy();
        }

        /// <summary>
        /// Maps camera distance to a volume. Distances are clamped to 300..1000: 300 pixels or
        /// closer gives maxVol, 1000 or farther gives -96. Example: at 650 pixels the factor is
        /// 0.5, so with maxVol 4 the result is -96 + 100 * 0.5 = -46.
        /// </summary>
        protected float GetVolume(float maxVol = 3){
		    float maxDist = 1000;
		    float minDist = 300;
		    float maxFall = -96f;

		    float dist = MathHelper.Clamp(Geometry.PointDistance(self.Pos, level.cam.Pos), minDist, maxDist);
		    float factor = 1f - (dist - minDist) / (maxDist - minDist); //nearer = louder
		    return Tween.ByFunction(maxFall, maxVol, factor, Tween.LinearTween);		
	    }

        /// <summary>
        /// Called every frame in both Rotating and Speeding; subclasses move the sprite here.
        /// </summary>
        protected abstract void UpdateSpeed();
        protected enum PoleState {
            Idle,
            Rotating,
            Speeding
        }
    }
}
