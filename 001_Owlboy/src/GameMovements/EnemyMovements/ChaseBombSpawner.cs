/*
 * Respawns a single named chase bomb after it is gone. When the tracked bomb's sprite reports
 * ShouldDelete and the alarm manager's alarm is off, a 120-frame countdown starts. When it ends, a
 * new ChaseBomb sprite is built at the original bomb's position. LoadAdditionalContent must run
 * before Update, since it records that position and the defined rectangles every replacement
 * reuses.
 */
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseBombSpawner : SpriteAnimator
    {
        string chaseBombName;
        int spawnTime;
        Vector2 bombPos;
        ChaseBomb chaseBomb;
        PoisoningAlarmManager alarmManager;

        public ChaseBombSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            chaseBombName = args[0];
        }

        public override void LoadAdditionalContent()
        {
            chaseBomb = level.enemyList[chaseBombName].MustGetAnimator<ChaseBomb>();
            bombPos = chaseBomb.self.Pos;
            alarmManager = level.npcList["AlarmManager"].MustGetAnimator<PoisoningAlarmManager>();
            // The rectangles are stored on the spawner's own sprite so that each new bomb receives
            // the same set.
            self.definedRectangles = chaseBomb.self.definedRectangles;
        }

        public override void Update(Sprite parent)
        {
            // spawnTime 0 means idle. The alarm is checked only when the countdown starts, not
            // while it runs.
            if (spawnTime <= 0)
            {
                if (chaseBomb.self.ShouldDelete() && !alarmManager.AlarmActive)
                {
                    spawnTime = 120;
                }
            }
            else
            {
                spawnTime--;
                if (spawnTime <= 0)
                {
                    TextureSprite enemy = TextureSprite.CreateSprite(level, "Enemies\\ChaseBomb\\spr_ChaseBomb_58x56", 58, 56, bombPos, level.spriteLayer);
                    enemy.definedRectangles = self.definedRectangles;
                    enemy.Alpha = 0f;

                    // The new bomb replaces the tracked one, so the spawner watches it next and
                    // the cycle can repeat.
                    chaseBomb = new ChaseBomb(level, enemy);
                    chaseBomb.AddTo(enemy);
                    chaseBomb.LoadAdditionalContent();
                }
            }
            base.Update(parent);
        }
    }
}
