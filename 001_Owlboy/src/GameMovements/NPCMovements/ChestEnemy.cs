/*
 * Keeps a blue chest hidden until every enemy listed in its arguments is gone, then reveals it and
 * starts a named event. The first argument is the event name and the rest are enemy ids.
 * LoadAdditionalContent resolves those ids into sprites, but only while the chest is unopened.
 * Update drops deleted enemies from that list, and once it is empty it calls Appear, so the
 * inherited hidden-chest logic takes over.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.NPCMovements
{
    public class ChestEnemy : ChestHidden
    {
        #region Fields
        Arguments args;
        List<TextureSprite> enemyList;
        string eventName;
        #endregion

        #region Constructor
        public ChestEnemy(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            this.args = args;

            self.SetNewTexture(64, 64, "Misc//spr_TreasureChestBlue_64x64");

            anim.setAnimationDetails(1, 3, 0, 0, .12f, 2);
            anim.setAnimationDetails(2, 5, -1, 1, .12f, -1);
            anim.setAnimationDetails(3, 4, 0, 0, .12f, 4);

            self.zOrder = int.MinValue;
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            eventName = args[0];
            AddEvent(eventName);

            enemyList = new List<TextureSprite>();

            SetCoinSpeed(3, 1);
            self.UpdateOffscreen = true;
        }
        #endregion

        public override void LoadAdditionalContent()
        {
            if (!isOpen)
            {
                // Index 0 holds the event name, so enemy ids start at 1. With no ids the list
                // stays empty and the chest appears on its first update.
                for (int i = 1; i < args.Count; i++)
                {
                    var id = args[i];
                    var s = level.enemyList[id] as TextureSprite;
                    enemyList.Add(s);
                }
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!isAppear)
            {
                foreach (var s in enemyList)
                {
                    // At most one deleted enemy is removed per update. The break right after
                    // Remove is needed because enumerating the list further after changing it
                    // would throw.
                    if (s.ShouldDelete())
                    {
                        enemyList.Remove(s);
                        break;
                    }
                }

                if(enemyList.Count <= 0)
                {
                    // Appear sets isAppear, so this branch and StartEvent run only once.
                    Appear();

                    StartEvent(eventName);
                }
            }
            else
                base.Update(parent);
        }
    }
}
