/*
 * Adds shaking, smoke and rolling sounds to SpikeballMovement while speedFactor is above zero. On
 * every fifth level tick, if the script is rotating, it may puff smoke behind the ball. It also
 * plays two rolling sounds whose volume falls with distance from the hero.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

  namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeballShaker : SpikeballMovement
    {
        /// <summary>
        /// SpikeBallCircleSpawner clears this, so balls spawned in a ring make no smoke.
        /// </summary>
        public bool CreateEffect = true;
    public SpikeballShaker(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {}

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (speedFactor > 0f)
            {
                SetShakeAmount(1f, 1f);
                if (script != null && script.RotationSpeed != 0f && level.ticks % 5 == 0)
                {
                    if (CreateEffect)
                    {
                        if (self.IsInsideView(level))
                        {
                            // Smoke appears at a random point up to 8 px from the ball and is
                            // drawn 10000 below it in zOrder.
                            var pos = self.Pos + Geometry.ToVector(Utility.Randomize(8), Geometry.Rad(Utility.Randomize(360)));
                            GamedevUtility.Option<ReuseSprite> particle = level.effects.CreateSmokeEffectSingle(pos, level.spriteLayer);
                            if (particle.HasValue)
                            {
                                ParticleMovement pm = particle.Value.MustGetAnimator<ParticleMovement>();
                                pm.vspeed = -0.5f + Utility.Randomize(0.5f);
                                pm.hspeed = -0.5f + Utility.Randomize(1f);
                                pm.frictionX = 0.05f;
                                pm.frictionY = 0.3f;
                                pm.self.zOrder = self.zOrder - 10000;
                            }
                        }
                    }

                    // spikeball rolling sound
                    float distanceFromHero = 1f - (Geometry.PointDistance(self.Pos, level.hero.Pos) / 640f);
                    // v falls with distance from the hero. At 0 px it gives 18, clamped to -3; at
                    // 320 px it gives -6, and at 640 px -30. Beyond 640 px it keeps falling.
                    float v = -30f + (distanceFromHero * (48f));
                    if (v > -3f) v = -3f;
                    Sound playingCue = AudioManager.getPlayingCue("click");
                    // If a click cue is already playing at v or louder, nothing new plays.
                    // Otherwise both sounds play, pitched by speedFactor, with the click 3 lower.
                    if (playingCue != null)
                    {
                        if (playingCue.GetVariable("Volume") < v)
                        {
                            AudioManager.PlaySoundPitched("SpikeballMove", "throw", speedFactor, v);
                            AudioManager.PlaySoundPitched("SpikeballMove2", "click", speedFactor, v - 3f);
                        }
                    }
                    else
                    {
                        AudioManager.PlaySoundPitched("SpikeballMove", "throw", speedFactor, v);
                        AudioManager.PlaySoundPitched("SpikeballMove2", "click", speedFactor, v - 3f);
                    }
                }
            }
        }
    }
}
