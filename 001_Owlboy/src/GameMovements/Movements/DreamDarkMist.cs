/*
 * Surrounds three NPCs, found in level.npcList by name, with six dark drifting mist sprites each.
 * It hands the mists to the DreamDarkness animator on the "DarknessController" NPC as a dictionary
 * keyed by each NPC's spriteID. The constructor does nothing; all lookups and sprite creation wait
 * for LoadAdditionalContent.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class DreamDarkMist : SpriteAnimator
    {
        public DreamDarkMist(Level level, TextureSprite self) : base(level,self)
        {
        }

        public override void LoadAdditionalContent()
        {
            var npcList = new List<Sprite>();
            var bomboman = level.npcList["Bomboman"];
            var oxin = level.npcList["Professor"];
            var mando = level.npcList["Mandolyn"];
            npcList.Add(bomboman);
            npcList.Add(oxin);
            npcList.Add(mando);

            var mists = new Dictionary<string, TextureSprite[]>();

            for (int i = 0; i < npcList.Count; i++)
            {
                var npc = npcList[i];
                var npcMists = new TextureSprite[6];
                // The six mists use three textures, each twice, at fixed offsets from the NPC.
                // Mist 2, for example, sits at (npc.X - 26, npc.Y - 12).
                for (int mist = 0; mist < 6; mist++)
                {
                    TextureSprite t = null;
                    switch (mist)
                    {
                        case 0:
                            var x0 = npc.X - 32;
                            var y0 = npc.Y - 15;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist3_50x10", 50, 10, x0, y0, level.layerDictionary["above"], true);
                            break;
                        case 1:
                            var x1 = npc.X - 20;
                            var y1 = npc.Y - 5;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist1_60x11", 60, 11, x1, y1, level.layerDictionary["above"], true);
                            break;
                        case 2:
                            var x2 = npc.X - 26;
                            var y2 = npc.Y - 12;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist2_99x22", 99, 22, x2, y2, level.layerDictionary["above"], true);
                            break;
                        case 3:
                            var x3 = npc.X-18;
                            var y3 = npc.Y-28;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist3_50x10",50,10, x3, y3, level.layerDictionary["above"], true);
                            break;
                        case 4:
                            var x4 = npc.X-30;
                            var y4 = npc.Y-22;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist1_60x11",60,11, x4, y4, level.layerDictionary["above"], true);
                            break;
                        case 5:
                            var x5 = npc.X-38;
                            var y5 = npc.Y-34;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist2_99x22",99,22, x5, y5, level.layerDictionary["above"], true);
                            break;
                        default:
                            var x = npc.X-36;
                            var y = npc.Y-15;
                            t = TextureSprite.CreateSprite(level, @"Levels\Dream\dreamMist3_50x10",50,10, x, y, level.layerDictionary["above"], true);
                            break;
                    }
                    // Every mist drifts with range 10 and is tinted dark grey (50, 50, 50), unlike
                    // the white dream clouds.
                    t.AddAnimator(new SaunaMist(level, t) { Range = 10 });
                    t.Tint = new Color(50, 50, 50);
                    npcMists[mist] = t;
                }
                // Dictionary.Add throws if two of the NPCs share a spriteID.
                mists.Add(npc.spriteID, npcMists);
            }

            // First throws if the controller carries no DreamDarkness animator.
            DreamDarkness bg = level.npcList["DarknessController"].SpriteAnimators.OfType<DreamDarkness>().First();
            bg.VillagerMists = mists;
        }
    }
}
