/*
 * Flies a large chopper that descends to Y 2400, then levels off and speeds away sideways while
 * its propeller cue rises and later fades out. The pos and velocity fields are integrated each
 * Update and written back to the sprite. A one-way reachedTargetY flag switches from descent to
 * departure. destroyDelay counts 200 frames before the sound fades to -96 and the sprite is
 * destroyed.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChopperDreadnaught : ChopperBase
    {
        private int targetY;
        private int destroyDelay;
        private bool reachedTargetY;

        private Vector2 pos;
        private Vector2 velocity;
        private float yDecel;
        private GameCue propellerSound;

        public ChopperDreadnaught(Level level, TextureSprite self)
            : base(level, self)
        {
            targetY = 2400;

            pos = self.Pos;
            self.IsFlipped = true;
            self.UpdateOffscreen = true;
            destroyDelay = 200;

            self.Animator.setAnimation(0, true);
            self.Animator.setAnimationSpeed(0, 0.12f);

            // Each instance gets its own random vertical easing rate, so several choppers level
            // off at different speeds.
            yDecel = 0.025f + Utility.Randomize(0.05f);

            propellerSound = new GameCue("sndCopterBlades2");
            propellerSound.Play();
            propellerSound.SetVolume(-32.0f);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!reachedTargetY)
            {
                // Vertical speed rises 0.05 per frame up to 4, reaching full descent speed after
                // 80 frames.
                velocity.Y = Utility.StepTowards(velocity.Y, 0.05f, 4.0f);
                if (pos.Y >= targetY)
                {
                    reachedTargetY = true;
                }
                self.angle = Utility.StepTowards(self.angle, Geometry.Rad(0.05f), Geometry.Rad(40.0f));

            }
            else
            {
                float angleTransfer = velocity.X / 6.0f;
                // Pitch is horizontal speed divided by 6, which reaches 1 at the top speed of 6.
                propellerSound.SetPitch(angleTransfer);
                velocity.Y = Utility.StepTowards(velocity.Y, yDecel, 0.0f);
                velocity.X = Utility.StepTowards(velocity.X, 0.05f, 6.0f);
                self.angle = Utility.StepTowards(self.angle, Geometry.Rad(0.1f), Geometry.Rad(40.0f));

            }
            float curAnimSpeed = self.Animator.GetAnimationSpeed(0);
            // Animation speed eases from the initial 0.12 down to 0.06 in steps of 0.002, which
            // takes 30 frames.
            curAnimSpeed = Utility.StepTowards(curAnimSpeed, 0.002f, 0.06f);
            self.Animator.setAnimationSpeed(0, curAnimSpeed);

            //Apply velocity to change position & allocate sprite
            pos += velocity;
            self.SetPosition(pos);

            destroyDelay--;
            if (destroyDelay <= 0)
            {
                // The fade moves 2 per frame, so from the cap of 3 the cue reaches -96 in about 50
                // frames, then the cue stops and the sprite is destroyed.
                propellerSound.DecreaseVolume(2.0f, -96.0f);
                if(propellerSound.GetVolume() <= -96.0f)
                {
                    propellerSound.Stop();
                    self.destroy();
                }
            }
            else
            {
                // Starting from -32 and rising 0.5 per frame, the volume reaches its cap of 3
                // after 70 frames.
                propellerSound.IncreaseVolume(0.5f, 3.0f);
            }

        }

    }
}
