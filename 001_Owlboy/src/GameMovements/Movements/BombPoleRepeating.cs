/*
 * Bomb pole that loops. It skips the idle trigger and starts in Rotating, then slides
 * horizontally, accelerating by 0.2 per frame toward 11 pixels per frame. The named argument right
 * picks the direction. When it passes the matching edge of its first defined rectangle, it snaps
 * back to its start and swings in again. When destroyed, OnDestroy restores the sprite and keeps
 * it hidden for a delay before it restarts.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements {
    public class BombPoleRepeating : BombPoleBase {
        readonly SpriteList origLayer;
        private Vector2 origPos, pos;
        private float hspeed;
        bool goingRight;

        bool respawning;
        int respawnDelay;

        public BombPoleRepeating(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
            origLayer = self.Layer;

            goingRight = args.GetMaybe<bool>("right").OrElse(false);
            origPos = pos = self.Pos;
            
            state = PoleState.Rotating;
        }

        public override void Update(Sprite parent) {
            // While respawning, the whole base update is skipped, so the pole neither moves,
            // rotates nor collides.
            if (respawning) {
                respawnDelay--;
                if (respawnDelay <= 0) {
                    respawning = false;
                }
            } else {
                base.Update(parent);
            }
        }

        protected override void UpdateSpeed() {
            int accel = 11;
            int targetAccel = goingRight ? accel : -accel;
            hspeed = Utility.StepTowards(hspeed, 0.2f, targetAccel);

            pos.X += hspeed;

            // hspeed and targetAccel share a sign, so the ratio is positive in both directions. At
            // full speed the interval is 5 ticks; at hspeed 5.5 it is 10.
            float freq = 15f - hspeed / targetAccel * 10f;
            if (freq < 1) {
                freq = 1;
            }
            if (level.ticks % (int)freq == 0 && self.IsInsideView(level)) {
                float vol = GetVolume();
                if(vol > -80f){
                    float pitch = (hspeed / targetAccel * 0.75f);
                    AudioManager.PlaySoundPitched("bombPoleUpdateSpeed", "break", pitch, vol);
                }
            }

            bool respawn = false;
            if (goingRight) {
                if (pos.X > self.definedRectangles[0].Right) {
                    pos = origPos;
                    respawn = true;
                }
            } else {
                if (pos.X < self.definedRectangles[0].X) {
                    pos = origPos;
                    respawn = true;
                }
            }

            if (respawn) {
                // Reset(0) only rewinds speed, angle and state; there is no hidden delay.
                Reset(0);
            }

            self.SetPosition(pos);
        }

        void Reset(int after){
            hspeed = 0;
            angleFactor = 0;
            self.angle = startAngle;
            state = PoleState.Rotating;
            // Only a positive delay hides the pole and pauses its updates.
            if (after > 0) {
                self.Alpha = 0;
                respawning = true;
                respawnDelay = after;
            }
        }

        public override void OnDestroy(Sprite parent){
            //die koordinaten der stange, bevor die bewegung resettet wurde, sind nicht gepspeichert
            // aber damit kann man kalkulieren wann nicht mehr sichtbar (time till respawn)
            float dist = goingRight ? Geometry.Distance(pos.X, self.definedRectangles[0].Right) : Geometry.Distance(pos.X, self.definedRectangles[0].X);
            // Remaining distance to the exit edge divided by 10 gives the hidden delay in frames.
            // Example: destroyed 400 pixels before the edge, it waits 40 frames.
            int respawnBuffer = (int)(dist / 10);

            Reset(respawnBuffer);

            pos = origPos;
            self.SetPosition(pos);  
            // The sprite is recovered and the layer saved at construction is put back, so the same
            // sprite runs again.
            self.Recover();
            self.Layer = origLayer;
        }
    }
}
