/*
 * Poison vent that runs only while the level's AlarmManager reports an active alarm. Every third
 * frame while near the camera view, it takes a PoisonSmoke from the shared poisonSmokes pool and
 * launches it at 6 pixels per frame. Each launch angle is a random offset from the spawn
 * direction. The spawn point is fixed at construction, 12 pixels from the sprite center along that
 * direction.
 */
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements {
    public class PoisonGrate : SpriteAnimator {
        readonly Pool<ReuseSprite> poisonSmokes;

        PoisoningAlarmManager alarmManager;

        int spawnDelay;

        Vector2 spawnPos;
        Rad spawnAngle;

        public PoisonGrate(Level level, TextureSprite self) : base(level, self) {
            poisonSmokes = level.sharedPools.Get("poisonSmokes", 50, level.effects.PremakePoisonSmoke);

            // A vertically flipped grate sprays at its angle plus 90 degrees; otherwise at plus
            // 270, the opposite side.
            if(self.flipped == Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipVertically){
                spawnAngle = new Rad(self.angle + Geometry.Rad(90));
            }else{
                spawnAngle = new Rad(self.angle + Geometry.Rad(270));
            }

            spawnPos = GamedevUtility.Utility.AsVector2(self.RealDestRect.Center) + Geometry.ToVector(12, spawnAngle);
        }

        public override void LoadAdditionalContent(){
            alarmManager = level.npcList["AlarmManager"].MustGetAnimator<PoisoningAlarmManager>();

            base.LoadAdditionalContent();
        }


        public override void Update(Sprite parent) {

             // The active flag mirrors the alarm. On the frame the alarm ends, the grate switches
             // off and skips the frame; it switches back on the first frame the alarm is on again.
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
                        // 0.9 instead of PoisonSmoke's default 0.975 fades faster: after 10
                        // frames, speed and alpha are about 0.35 of their start instead of 0.78.
                        poison.SetFadeFactorPerStep(.9f);
                    }
                }
            }
        }
    }
}
