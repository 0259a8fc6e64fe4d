/*
 * Plays one of a set of ambient sounds at random intervals of 30 to 499 frames, choosing the sound
 * by weighted seeds that grow for sounds not played recently. Update counts the timer down, plays
 * a sound when it reaches zero and then restarts it; a timer already at zero is just restarted.
 * JustMadeSound is true for the frame a sound plays. PlaySoundByIndex also sets @override so
 * JustMadeSound stays true through the next Update, which would otherwise clear it.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AmbientSoundManager : SpriteAnimator
    {
        /// <summary>
        /// sounds and volumes are parallel arrays, read with the same index.
        /// </summary>
        private readonly string[] sounds;
        private readonly int[] volumes;
        /// <summary>
        /// One weight per sound, all starting at 10. GetSeededIndex grows every weight by 2 per
        /// pick and resets the chosen sound's weight to 1.
        /// </summary>
        private readonly int[] seeds;
        private int timer;
        private bool @override;

        private const int MinDelay = 30;
        private const int MaxDelay = 500;

        public AmbientSoundManager(Level level, TextureSprite self, string[] sounds, int[] volumes) : base(level, self)
        {
            this.sounds = sounds;
            this.volumes = volumes;
            self.UpdateOffscreen = true;

            seeds = new int[sounds.Length];
            for (int i = 0; i < seeds.Length; i++)
            {
                seeds[i] = 10;
            }

            level.Interactors.AddToInteractiveList(this);
        }

        public bool JustMadeSound { get; private set; }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;

            JustMadeSound = false;
            if (@override)
            {
                JustMadeSound = true;
                @override = false;
            }

            if (timer > 0)
            {
                timer--;
                if (timer == 0)
                    PlaySound();
            }
            else
                RestartTimer();
        }

        public void PlaySoundByIndex(int index)
        {
            var volume = GetRandomizedVolume(index);
            AudioManager.PlaySound("ambientSound", sounds[index], volume);
            JustMadeSound = true;
            @override = true;
        }

        public void PlaySound()
        {
            var index = GetSeededIndex();
            var volume = GetRandomizedVolume(index);
            AudioManager.PlaySound("ambientSound", sounds[index], volume);
            JustMadeSound = true;
            RestartTimer();
        }

        public void PlaySoundThisTick()
        {
            // The next Update decrements 1 to 0 and plays a seeded pick on that frame.
            timer = 1;
        }

        private int GetSeededIndex()
        {
            // Each seed is multiplied by a random value from 0 to 19, and the largest product
            // wins; ties keep the earlier index. If every product is 0, index 0 wins. For example,
            // seeds [10,12] with rolls 3 and 2 give 30 against 24, so index 0 plays and the seeds
            // become [1,14].
            var maxSeed = 0;
            var maxSeedIndex = 0;
            for (int i = 0; i < seeds.Length; i++)
            {
                int seed = seeds[i];
                // The comparison and the best value stored both use the randomised seed.
                var finalSeed = seed * GameInfo.random.Next(20);
                if (finalSeed > maxSeed)
                {
                    maxSeed = finalSeed;
                    maxSeedIndex = i;
                }
                seeds[i] += 2;
            }

            seeds[maxSeedIndex] = 1;
            return maxSeedIndex;
        }

        private float GetRandomizedVolume(int index)
        {
            var originalVolume = volumes[index];
            // Adds a random offset in [-1, 1) to the configured volume.
            var difference = (float) GameInfo.random.NextDouble() * 2 - 1;
            return originalVolume + difference;
        }

        private void RestartTimer()
        {
            timer = GameInfo.random.Next(MinDelay, MaxDelay);
        }
    }
}
