/*
 * While the level's escaping air area is active, places a pooled FreezeBook every 15 to 30 ticks.
 * Each book goes into a random one of this sprite's defined rectangles, on the sprite's layer.
 * While the area is inactive, nothing on this sprite updates.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FreezeBookArea : SpriteAnimator
    {
        int bookDelay;

        Pool<ReuseSprite> bookPool;
        EscapingAirArea escapeArea;

        public FreezeBookArea(Level level, TextureSprite self) : base(level, self)
        {
            bookDelay = 15 + Utility.Randomize(15);
            // The pool is keyed "freezeBook" and holds 25 sprites, each cut from a 19×18 frame
            // strip.
            bookPool = Pool.SharedSprites<FreezeBook>("freezeBook", level, 25, "Misc\\Books\\book19x18_strip20", 19, 18);
        }

        public override void LoadAdditionalContent()
        {
            // The level must contain an npc named EscapeAirHoleLite that carries an
            // EscapingAirArea.
            escapeArea = level.npcList["EscapeAirHoleLite"].MustGetAnimator<EscapingAirArea>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if(escapeArea.active)
            {
                bookDelay--;
                if(bookDelay <= 0)
                {
                    bookDelay = 15 + Utility.Randomize(15);
                    var rect = self.definedRectangles.GetRandomItem();
                    bookPool.PlaceParticle(rect, self.Layer);
                }
                // base.Update runs only while the area is active.
                base.Update(parent);
            }
        }
    }
}
