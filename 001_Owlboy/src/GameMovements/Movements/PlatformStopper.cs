/*
 * Holds a platform pillar at a stop until broken. It breaks when the grounded hero stands on the
 * pillar while the pillar's Y equals the check value. It also breaks when the hero overlaps its
 * first defined rectangle. Breaking gives the pillar a new maximum Y, plays five explosions and
 * hides the stopper. When the level has an AbyssDeathManager, the stopper joins that manager's
 * restart list, and Restart restores it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class PlatformStopper : SpriteAnimator, IRestartable
    {
        string platformId;
        PlatformPillar pillarMove;
        int platformCheckY;
        int newPlatfromMaxY;

        bool broken;

        public PlatformStopper(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // The arguments are the pillar's npc id, the Y to check, and the pillar's new maximum
            // Y.
            platformId = args[0];
            platformCheckY = Parse.AsInt(args[1]);
            newPlatfromMaxY = Parse.AsInt(args[2]);
        }

        public void Restart()
        {
            self.Visible = true;
            broken = false;
        }

        public override void LoadAdditionalContent()
        {
            this.pillarMove = level.npcList[platformId].MustGetAnimator<PlatformPillar>();
            // The stopper joins the restart list only in levels that have an AbyssDeathManager.
            if(level.npcList.ContainsKey("AbyssDeathManager"))
            {
                var abyssDeathManager = level.npcList["AbyssDeathManager"].MustGetAnimator<AbyssDeathManager>();
                abyssDeathManager.AddToRestartList(this);
            }
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if(!broken)
            {
                if(pillarMove.PlayerOnTop && level.heroMove.gravity.BottomCollision)
                {
                    // The pillar must sit at exactly this Y; any other position is skipped.
                    if(pillarMove.self.Y == platformCheckY)
                    {
                        Break();
                    }
                }
                if (self.definedRectangles != null)
                {
                    if (level.heroMove.self.Intersects(self.definedRectangles[0]))
                    {
                        Break();
                    }
                }
            }
            base.Update(parent);
        }

        void Break()
        {
            pillarMove.SetNewMaxY(newPlatfromMaxY);
            var selfMidX = self.X + self.Width / 2;
            var selfMidY = self.Y + self.Height / 2;
            for(int i = 0; i < 5; i++)
            {
                // Explosions land within 8 pixels of the stopper's centre on each axis.
                var pos = new Vector2(selfMidX + 8 - Utility.Randomize(16), selfMidY + 8 - Utility.Randomize(16));
                level.effects.CreateSmallExplosion(pos, self.Layer);
            }
            self.Visible = false;
            // The broken flag stops further checks until Restart clears it.
            broken = true;
        }
    }
}
