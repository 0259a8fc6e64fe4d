/*
 * Drives a fixed set of basic pirate cannons, named by npc id in its arguments. It does so only
 * while the hero overlaps one of its defined rectangles. Its Update does not call the base update;
 * it only calls UpdateCannon once per cannon on frames when the hero is inside.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AutoCannonManager : SpriteAnimator
    {
        private readonly List<PirateAutoCannonBasic> cannonList;
        private readonly List<string> cannonIds;

        public AutoCannonManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            cannonList = new List<PirateAutoCannonBasic>();
            cannonIds = new List<string>();
            self.UpdateOffscreen = true;

            // Each argument is an npcList id of a PirateAutoCannonBasic to drive.
            foreach (string arg in args)
            {
                cannonIds.Add(arg);
            }
        }

        public override void LoadAdditionalContent()
        {
            foreach (string id in cannonIds)
            {
                // Each id must already be present in npcList when content loads.
                PirateAutoCannonBasic cannon = level.npcList[id].MustGetAnimator<PirateAutoCannonBasic>();
                cannonList.Add(cannon);
            }
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            foreach (Rectangle activateRect in self.definedRectangles)
            {
                if (level.hero.CollidesWith(activateRect))
                {
                    foreach (PirateAutoCannonBasic cannon in cannonList)
                    {
                        cannon.UpdateCannon();
                    }
                    // Stops after the first matching rectangle, so overlapping rectangles never
                    // advance a cannon twice in one frame.
                    break;
                }
            }
        }
    }
}
