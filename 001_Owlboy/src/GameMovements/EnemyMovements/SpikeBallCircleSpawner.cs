/*
 * Spawns a ring of spikeball enemies around the spawner sprite from the five arguments listed in
 * the comment below, all parsed as floats. Each ball starts distance pixels right of the spawner.
 * It gets a SpikeballShaker running an infinite circle script centred on the spawner and starting
 * at that ball's own angle.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    /*
     *  Summon balls to spin in a circle
     * 
     *  args: 
     *  [0] {int} distance
     *  [1] {float} rotation step between two balls
     *  [2] {int} start rotation
     *  [3] {int} end rotation
     *  [4] {float} speed
     *
     *  example: 
     *  addAnimation=SpikeBallCircleSpawner:90;12;0;360;0.0075
     * 
     */
    public class SpikeBallCircleSpawner : SpriteAnimator
    {
        public SpikeBallCircleSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var distance = args[0].AsFloat();
            var timesToRotate = args[1].AsFloat();
            var startRotation = args[2].AsFloat();
            var maxRotation = args[3].AsFloat();
            var speed = args[4].AsFloat();

            // The end rotation is exclusive. The example, 0 to 360 in steps of 12, gives angles 0
            // through 348, so 30 balls.
            for (var i = startRotation; i < maxRotation; i += timesToRotate)
            {
                Vector2 newPosition = new Vector2(self.X + distance, self.Y);
                var spikeBall = TextureSprite.CreateSprite(_spriteHandler, "spikeball", 66, 72, newPosition, self.Layer);
                var m_spikeBallMovement = new SpikeballShaker(level, spikeBall, new string[] { "moveCircleInfinite:" + self.X + ";" + self.Y + ";" + i + ";" + speed });
                m_spikeBallMovement.CreateEffect = false;
                m_spikeBallMovement.AddTo(spikeBall);
                // Each ball gets a unique ID built from the spawner's ID.
                spikeBall.spriteID = self.spriteID + GameInfo.UniqueSpriteId;
                level.AddToEnemyList(spikeBall);
            }
        }
    }
}
