/*
 * Sets up the pirate ship fight room. LoadAdditionalContent finds and hides the falling crate on
 * the "BattleCrate" NPC and gathers the alarm doors of NPCs whose IDs start with "Door".
 * PrepareFightRoom later hides two wall-layer backdrops, destroys two pointer NPCs and closes
 * every gathered door. It therefore relies on LoadAdditionalContent having run first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using System.Linq;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class PirateShipBattleManager : SpriteAnimator
    {
        FallingCrate crate;
        List<AlarmDoor> doors;
        string[] backdropsToHide = new[] {"bridge-1", "bridge-2"};
        string[] pointersToHide = new[] {"Pointer6", "Pointer7"};

        public PirateShipBattleManager(Level level, TextureSprite self) : base(level, self)
        {
            doors = new List<AlarmDoor>();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // First() takes the first FallingCrate animator on that sprite and throws if there is
            // none.
            crate = level.npcList["BattleCrate"].SpriteAnimators.OfType<FallingCrate>().First();
            crate.Hide();
            foreach (var sprite in level.npcList.Values)
            {
                if (sprite.spriteID.StartsWith("Door"))
                {
                    var door = sprite.GetAnimator<AlarmDoor>();

                    if (door != null)
                        doors.Add(door);
                }
            }
        }

        public void PrepareFightRoom()
        {
            foreach (var backdropId in backdropsToHide)
            {
                // storedBackdrops maps a backdrop ID to its tile index in the wall layer, and that
                // tile is then made invisible.
                var backdropIndex = level.storedBackdrops[backdropId];
                level.layerDictionary["wallLayer"].tiles[backdropIndex].visible = false;
            }

            foreach (var pointerName in pointersToHide)
            {
                level.npcList[pointerName].destroy();
            }

            foreach (var door in doors)
                door.Close();
        }
    }
}
