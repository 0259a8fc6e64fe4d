/*
 * A MolstromBase variant that passes its constructor arguments and its Update straight to the base
 * class and adds no behavior of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using GameMovements.Movements;
        using Owlboy.ScreenManagement;
        using Owlboy.ScreenManagement.Animators;
        using Owlboy.ScreenManagement.Renderers;

        public class MolstromRidingDreadnought : MolstromBase
        {
            public MolstromRidingDreadnought(Level level, TextureSprite self, Arguments args)
            : base(level, self, args)
            {
            }
            /// <summary>
            /// This override only calls the base, so the behavior is the same as MolstromBase's.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
            }
        }
    }
}
