/*
 * Wraps a sprite in a plain SpriteAnimator whose only setup is passing its sprite handler and
 * sprite to the shared Molstrom animation builder.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.NPCMovements;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.GameMovements.Movements;

    public class CutsceneMolstrom : SpriteAnimator
    {
    	public CutsceneMolstrom(Level level, TextureSprite self) : base(level, self)
    	{
            AnimationCreator.CreateMolstromAnims(this._spriteHandler, self);
    	}
    }
}
