/*
 * Holds the state shared by all instructions of one script: movement speed, the fractional pixel
 * remainders carried between updates, optional gravity and animation components, and the sprite
 * effects used for each facing. It also lets an instruction redirect which instruction the script
 * starts next.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;

public class ScriptContext
{
    public const float Epsilon = 0.01f;

    private ScriptedMovement2 script;

    public float MoveSpeed;
    public float CumulativeX;
    public float CumulativeY;

    public Gravity Gravity;
    public IAnimationController Animations;

    public bool Directional;
    public SpriteEffects Left;
    public SpriteEffects Right;

    public ScriptContext(ScriptedMovement2 script, bool spriteFlipped)
    {
        this.script = script;
        this.MoveSpeed = 1f;

        if (spriteFlipped)
        {
            Left = SpriteEffects.FlipHorizontally;
            Right = SpriteEffects.None;
        }
        else
        {
            Left = SpriteEffects.None;
            Right = SpriteEffects.FlipHorizontally;
        }
    }

    public void GoToInstruction(int index)
    {
        script.GoToInstruction(index);
    }
}
