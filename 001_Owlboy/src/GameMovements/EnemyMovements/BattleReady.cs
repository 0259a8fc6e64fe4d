/*
 * Ties one enemy to a named battle room and can hold its movement back for a set number of frames
 * after the battle starts. The room is found by the first argument while content loads, and the
 * optional "delay" argument gives the frame count, 0 when absent.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BattleReady : SpriteAnimator
    {
		private readonly string battleRoomName;
		private BattleRoomBase battleRoom;

        public BaseEnemyMovement EnemyMove { get; private set; }

        private int battleDelay;

        public BattleReady(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            battleRoomName = args[0];

            battleDelay = args.GetMaybe<int>("delay").OrElse(0);
        }

        public override void LoadAdditionalContent()
        {
            battleRoom = level.npcList[battleRoomName].MustGetAnimator<BattleRoomBase>();
            battleRoom.AddEnemy(this);

            EnemyMove = self.MustGetAnimator<BaseEnemyMovement>();

            // With a positive delay, this animator and the enemy's movement both start inactive.
            // The room's StartBattle reactivates this animator, and Update then counts down: with
            // delay 30, the movement switches on during the 30th active frame.
            if(battleDelay > 0)
            {
                active = false;
                EnemyMove.active = false;
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if(active && battleDelay > 0)
            {
                battleDelay--;

                if(battleDelay <= 0)
                {
                    EnemyMove.active = true;
                }
            }

            base.Update(parent);
        }

    }
}
