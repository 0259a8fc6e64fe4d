/*
 * A sprite animation registered with the level's interactors. Start resumes it, and Stop halts it
 * and rewinds to frame 0 so it rests on its first frame.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class Alarm : SpriteAnimator
    {
        public Alarm(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 1, false, null);
            self.DefineAnimation(5, -1, 0, 0.12f, -1, "", null);
            level.AddToInteractors(this);
        }

        public void Start()
        {
            self.Animator.active = true;
        }
        public void Stop()
        {
            self.Animator.active = false;
            self.Animator.CurrentFrame = 0;
        }
    }
}
