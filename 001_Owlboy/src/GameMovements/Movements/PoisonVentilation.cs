/*
 * Alarm-driven smoke vent like PoisonGrate, but it always sprays opposite its sprite angle and
 * asks the shared poisonSmokes pool for a size of 75. Every third frame near the view, it launches
 * one smoke at 6 pixels per frame with a random offset. That smoke fades with factor 0.8, so it
 * vanishes sooner than grate smoke.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class PoisonVentilation : SpriteAnimator {
        readonly Pool<ReuseSprite> poisonSmokes;

        PoisoningAlarmManager alarmManager;

        int spawnDelay;

        Vector2 spawnPos;
        Rad spawnAngle;

        public PoisonVentilation(Level level, TextureSprite self) : base(level, self) {
            poisonSmokes = level.sharedPools.Get("poisonSmokes", 75, level.effects.PremakePoisonSmoke);
            // Spray direction is the sprite angle plus 180 degrees; the spawn point is 12 pixels
            // that way from the sprite center.
            spawnAngle = new Rad(self.angle + Geometry.Rad(180));

            spawnPos = GamedevUtility.Utility.AsVector2(self.RealDestRect.Center) + Geometry.ToVector(12, spawnAngle);
        }

        public override void LoadAdditionalContent(){
            alarmManager = level.npcList["AlarmManager"].MustGetAnimator<PoisoningAlarmManager>();

            base.LoadAdditionalContent();
        }


        public override void Update(Sprite parent) {
            // On the frame the alarm ends, the vent switches off and returns; it restarts on the
            // first frame the alarm is on.
            if(active){
                if(alarmManager.AlarmActive == false){
                    active = false;
                    return;
                }
            }else{
                if(alarmManager.AlarmActive == false){
                    return;
                }else{
                    active = true;
                }
            }

            if(level.cam.IsCloseWithinView(self.X, self.Y)){
                // spawnDelay starts at 0, so the first smoke appears on the first frame in view,
                // then every third frame.
                spawnDelay--;
                if(spawnDelay <= 0){
                    spawnDelay = 3;
                    Option<ReuseSprite> newSprite = poisonSmokes.PlaceParticle(spawnPos, self.Layer);
                    if (newSprite.HasValue) {
                        Rad randAngle = spawnAngle + Geometry.Rad(15 - Utility.Randomize(30f));
                        PoisonSmoke poison = newSprite.Value.MustGetAnimator<PoisonSmoke>();
                        poison.SetVelocity(6f, randAngle);
                        // At 0.8 per frame, speed and alpha drop to about 11% after 10 frames.
                        poison.SetFadeFactorPerStep(.8f);
                    }
                }
            }            
        }
    }
}
