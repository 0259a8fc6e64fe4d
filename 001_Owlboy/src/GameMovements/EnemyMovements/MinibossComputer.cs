using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// The computer in the ceiling of the lava dungeon's miniboss room (npc "Computer"). The boss's
    /// hat, once put into the ceiling, turns it on; each plug shock reaches it, the second one from
    /// the lightning that kills the boss.
    /// </summary>
    public class MinibossComputer : SpriteAnimator
    {
        private bool turnedOn;

        public MinibossComputer(Level level, TextureSprite self) : base(level, self)
        {
            // The sprite's own animation, where it has one, runs once the computer is on.
            if (self.Animator != null)
            {
                self.Animator.active = false;
            }
        }

        public void TurnOn()
        {
            if (turnedOn)
            {
                return;
            }
            turnedOn = true;
            if (self.Animator != null)
            {
                self.Animator.active = true;
            }
        }

        public void Shock(bool secondTime)
        {
            AudioManager.PlaySound("MinibossComputerShock", "flash");
            level.cam.SetShakeAmount(secondTime ? 6f : 3f, 0.25f);
        }
    }
}
