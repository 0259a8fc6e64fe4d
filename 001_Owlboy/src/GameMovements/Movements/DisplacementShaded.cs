/*
 * Gives the sprite a DisplacementShader at construction and turns on effect rendering;
 * ShaderShockwave builds on this setup to rework the sprite's texture.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DisplacementShaded : SpriteAnimator
    {
        public DisplacementShaded(Level level , TextureSprite self) : base (level , self) 
        {

            self.Shader = new DisplacementShader(_spriteHandler); // sets the shader , specfically a displacement shader for this component.
            self.UseEffect = true;
        }
    }
}
