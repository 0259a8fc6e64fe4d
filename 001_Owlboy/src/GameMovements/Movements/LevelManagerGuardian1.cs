/*
 * Prepares the guardian arena on load and clears a short-lived flight zone soon after. The
 * waterfall starts inactive and a delayed callback turns it on unless DisableWaterfall is set,
 * which happens when the guardian is already defeated; otherwise a strip of tiles becomes
 * obstacles. The player is healed to full, seven Gawk enemies are aimed at GawkTarget and told not
 * to chase, and a ForceFlightArea sprite is added, then destroyed in Update once ticks pass 10.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerGuardian1 : LevelManager
    {
        private WaterfallArea waterfall;
        private TextureSprite flyArea; //must not be static

        public bool DisableWaterfall = false;

        public LevelManagerGuardian1(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            waterfall = level.TryGetAnimator<WaterfallArea>("WaterfallArea1").OrElse(null);
            waterfall.active = false;
            // ActivateWaterfall runs after 2 * 60 = 120 as counted by Delay, and reads
            // DisableWaterfall at that moment, not now.
            Delay(2 * 60, ActivateWaterfall);
            GetSprite("BridgeCollapser").destroy();

            if (Flag("Dungeon1\\GuardianDefeated") == 1)
            {
                GetAnimator<WaterfallRemover>("WaterfallRemover").RemoveWaterfalls();
                // Sets the field on the LevelManagerGuardian1 attached to the LevelManager sprite;
                // the delayed ActivateWaterfall reads DisableWaterfall when it fires.
                GetAnimator<LevelManagerGuardian1>("LevelManager").DisableWaterfall = true;
            }
            else
            {
                convertToObstacle(939, 214, 970, 214);
            }

            level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth; //return the players health to full

            setTarget("Gawk1", "GawkTarget");
            DontChaseOtus("Gawk1");
            setTarget("Gawk2", "GawkTarget");
            DontChaseOtus("Gawk2");
            setTarget("Gawk3", "GawkTarget");
            DontChaseOtus("Gawk3");
            setTarget("Gawk4", "GawkTarget");
            DontChaseOtus("Gawk4");
            setTarget("Gawk5", "GawkTarget");
            DontChaseOtus("Gawk5");
            setTarget("Gawk6", "GawkTarget");
            DontChaseOtus("Gawk6");
            setTarget("Gawk7", "GawkTarget");
            DontChaseOtus("Gawk7");

            GetSprite("ExamineStatue").canTalk = false;
            flyArea = new TextureSprite(level.sprites, "white");
            flyArea.SetPosition(15300, 3434);
            flyArea.definedRectangles = new System.Collections.Generic.List<Rectangle>();
            // Spans x 15000 to 15600 and y 3234 to 3500, which contains the sprite position
            // (15300, 3434).
            flyArea.definedRectangles.Add(new Rectangle(15000, 3234, 600, 266));
            flyArea.AddAnimator(new ForceFlightArea(level, flyArea, new Arguments()));
            level.spriteLayer.Add(flyArea);
        }

        private void convertToObstacle(int mingx, int mingy, int maxgx, int maxgy)
        {
            level.col.MakeIntoObstacles(mingx, mingy, maxgx, maxgy);
        }

        private void setTarget(string gawk, string targetId)
        {
            var target = level.storedSprites[targetId];
            // Copies the target's X and Y at call time, so later moves of GawkTarget are not
            // followed.
            GetAnimator<GawkHiding>(gawk).SetTarget(target.X, target.Y);
        }

        private void DontChaseOtus(string name)
        {
            GetAnimator<GawkHiding>(name).DontChaseOtus();
        }

        private void ActivateWaterfall()
        {
            if (waterfall != null)
            {
                waterfall.active = !DisableWaterfall;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // flyArea is assigned in LoadAdditionalContent, which must have run before the first
            // Update that passes this check.
            if (level.ticks > 10)
            {
                flyArea.destroy();
            }
        }
    }
}
