/*
 * Moves one background chopper from its spawn toward and past a pivot point, then fades its sound
 * and destroys it. Reset gives a new flight its randomized vertical speed and speed scale.
 * SetPivotPoint must come after Reset, because Reset zeroes the horizontal speed that
 * SetPivotPoint sets. Each Update accelerates the chopper toward the side it faces, bends its
 * vertical speed, tilts it with its horizontal speed and adjusts its propeller cue. Only a chopper
 * given SetDominant plays the cue, so a wave produces one propeller loop instead of one per
 * chopper.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChopperBack : SpriteAnimator, IResettable
    {
        //Sound
        private GameCue propellerSound;
        private float volume;
        private bool isFading;

        //Movement settings
        private Vector2 velocity; //Present the movement of the chopper
        private Vector2 pos; //Position to set the chopper
        private Vector2 pivotPoint;
        private float speedCoeff; //Speed coefficient to differenciate the velocity per chopper
        private bool moveRight; //If new direction is going to be switch to the right
        private bool dominant; //To control the sound of the battlenoise 

        public ChopperBack(Level level, TextureSprite self) : base(level, self)
        {
            propellerSound = new GameCue("sndChoppersMany");

            self.Tint = new Color(128, 128, 128, 255);
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(8, -1, 0, 0.06f, -1, "");
            self.Animator.PlayAnimation(0);

            speedCoeff = 1.0f;
            pos = self.Pos;
        }

        public void SetPivotPoint(Vector2 pPoint)
        {
            pivotPoint = pPoint;
            // The chopper faces right when the pivot lies to its right and starts at a horizontal
            // speed of 2 toward it.
            self.IsFlipped = pivotPoint.X > self.X;
            if (self.IsFlipped) velocity.X = 2.0f;
            else velocity.X = -2.0f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            if (self.IsFlipped)
            {
                velocity.X += 0.01f;
            }
            else
            {
                velocity.X -= 0.01f;
            }
            // Horizontal speed grows by 0.01 per frame in the facing direction. Starting from 2,
            // it reaches the cap of 4 after 200 frames.
            velocity.X = Utility.Clamp(velocity.X, -4.0f, 4.0f);

            // True once the chopper has moved past the pivot in its facing direction. It is only
            // acted on together with the camera-distance check below.
            bool test = self.IsFlipped ? pos.X > pivotPoint.X : pos.X < pivotPoint.X;
            //Make them fall
            velocity.Y -= 0.01f;
            // Reset starts vertical speed at 0.5 plus a random amount, and it drops 0.01 per
            // frame. At 0.5 it crosses zero after 50 frames and then reverses, clamped at -4.
            velocity.Y = Utility.Clamp(velocity.Y, -4.0f, 4.0f);

            //Apply velocity
            pos += velocity * speedCoeff;
            self.SetPosition(pos);
            // The tilt is velocity.X * 8 passed through Geometry.Rad, so the speed cap of 4 gives
            // Geometry.Rad(32).
            self.angle = Geometry.Rad(velocity.X * 8.0f);

            if (!isFading)
            {
                float dist = self.Pos.PointDistance(level.cam.Pos);
                if (dominant)
                {
                    // SetDominant already set the volume to -48, so stepping toward -48 holds it
                    // there. Pitch is the absolute horizontal speed divided by 4, which gives 1 at
                    // the speed cap.
                    volume = Utility.StepTowards(volume, 0.5f, -48.0f);
                    propellerSound.SetVolume(volume);
                    propellerSound.SetPitch(Utility.Abs(velocity.X) / 4.0f);
                }
                if (test && dist > 500.0f)
                {
                    isFading = true;
                }
            }
            else
            {
                volume = Utility.StepTowards(volume, 0.5f, -96.0f);
                propellerSound.SetVolume(volume);
                // Fading moves 0.5 per frame, so a dominant chopper at -48 reaches -96 after 96
                // frames and then stops its cue and destroys itself.
                if (volume <= -96.0f)
                {
                    self.UpdateOffscreen = false;
                    propellerSound.Stop();
                    self.destroy();
                }
            }
        }

        public void Reset()
        {
            velocity = Vector2.Zero;
            velocity.Y = 0.5f + Utility.Randomize(0.5f);
            isFading = false;

            self.UpdateOffscreen = true;

            // Scales the whole velocity by 1 plus a random amount, so choppers in a wave move at
            // differing paces.
            speedCoeff = 1.0f + Utility.Randomize(0.2f);
            pos = self.Pos;
            dominant = false;
        }

        //First arrived chopper takes the role of having the sound to prevent a blast of chopper instances
        public void SetDominant()
        {
            dominant = true;
            propellerSound.Play();
            volume = -48.0f;
            propellerSound.SetVolume(volume);

        }

    }
}
