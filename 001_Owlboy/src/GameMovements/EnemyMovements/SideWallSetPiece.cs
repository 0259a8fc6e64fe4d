/*
 * Adds nothing to SetPiece; construction passes level, sprite and arguments straight to the base.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SideWallSetPiece : SetPiece
    {
        public SideWallSetPiece(Level level, TextureSprite self, Arguments args)
            : base(level, self, args)
        {
            
        }
    }
}
