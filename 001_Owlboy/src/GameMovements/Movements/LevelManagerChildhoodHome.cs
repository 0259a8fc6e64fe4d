/*
 * After the base content loads, attaches a GlowingNPC animator to the stored sprites Tyto and Bubo
 * and to the hero, with casts that assume both stored entries are TextureSprites.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerChildhoodHome : LevelManager
    {
        public LevelManagerChildhoodHome(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var tyto = (TextureSprite)level.storedSprites["Tyto"];
            var bubo = (TextureSprite)level.storedSprites["Bubo"];
            tyto.AddAnimator(new GlowingNPC(level, tyto));
            bubo.AddAnimator(new GlowingNPC(level, bubo));
            level.hero.AddAnimator(new GlowingNPC(level, level.hero));
        }
    }
}
