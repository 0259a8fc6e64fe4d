/*
 * Declares a set piece kind that adds nothing to SetPiece; its constructor only passes its
 * arguments on.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HolyWallSetPiece : SetPiece
    {
        public HolyWallSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }
    }
}
