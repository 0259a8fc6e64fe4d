/*
 * Raises the player's maximum health with a burst of effects. createEvent sprinkles glow particles
 * over the health bar, flags the bar to move down, raises MaxHealth, refills current health and
 * finishes at once.
 */
using GamedevUtility;


namespace Owlboy.GameEvents.EventClasses
{
    public class IncreaseHealthEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private int amount;

        public IncreaseHealthEvent(EventQueue thisQueue, int amount) : base(thisQueue)
        {
            this.amount = amount;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Twenty particles go to x = 40 plus a random offset within the bar width and y = 15
            // plus Randomize(10); when the pool returns no particle, that spawn is skipped and
            // fewer appear.
            for (int i = 0; i < 20; i++)
            {
                int posX = 40 + GamedevUtility.Utility.Randomize(level.guiUpdater.healthBar.HealthBarWidth);
                int posY = 15 + GamedevUtility.Utility.Randomize(10);
                Option<ReuseSprite> spawned = level.CoinMaker.glowParticles.PlaceParticle(posX, posY, level.guiLayer);
                if (spawned.HasValue)
                {
                    spawned.Value.zOrder = int.MaxValue;
                }
            }
            level.guiRender.moveHealthBarDown = true;

            level.CurrentPlayerInfo.MaxHealth += amount;
            // Current health becomes the new maximum: MaxHealth 10 with amount 2 gives 12 of 12.
            level.CurrentPlayerInfo.currentHealth = level.CurrentPlayerInfo.MaxHealth;
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
