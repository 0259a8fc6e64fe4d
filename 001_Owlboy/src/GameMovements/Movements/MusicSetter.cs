/*
 * On level tick 3, starts the ground music track if one has been set, and a flying track named
 * "none", each only if it has not already started.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class MusicSetter : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        public Option<string> Track;

        public MusicSetter(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
        }

        public void SetTrack(string track) => Track = track;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            // Only tick 3 is checked, so a track set after that tick is not started here.
            if (level.ticks == 3 && Track.HasValue)
            {
                if (!AudioManager.HasMusicGroundStarted())
                {
                    AudioManager.PlayMusicGround(Track.Value, 0, 0, 0.5f, 0.5f, false, true);
                }
                if (!AudioManager.HasMusicFlyingStarted())
                {
                    AudioManager.PlayMusicFlying("none", 0, 0, 0.5f, 0.5f);
                }
            }
        }
    }
}
