/*
 * An animator whose loading and update overrides have empty bodies, so attaching it adds no
 * per-frame behavior and bypasses the base class's loading and update.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Geometry;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class WallMolstrom : SpriteAnimator
    {
        float length;
        float angle;

        public WallMolstrom(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
        }

        public override void Update(Sprite parent)
        {
        }
    }
}
