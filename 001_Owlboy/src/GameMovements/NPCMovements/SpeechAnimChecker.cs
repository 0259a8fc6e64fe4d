/*
 * Maps talking animations to the idle animation that should follow them. AddSpeechAnimEnd
 * registers a pair, optionally with a frame to freeze on. CheckSpeechAnimEnd, called from outside,
 * switches the shared TextureSpriteAnimator whenever its current animation is a registered one.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements;

public class SpeechAnimChecker : SpriteAnimator
{
    #region Declarations

    private TextureSpriteAnimator anims;
    private List<int> speechAnimsToCheck;
    private Dictionary<int, int> animsToJumpTo;
    private Dictionary<int, int> freezeFrameToJumpTo;

    #endregion
    
    public SpeechAnimChecker(Level level, TextureSprite self, TextureSpriteAnimator anims) : base(level, self)
    {
        this.anims = anims;
        speechAnimsToCheck = new List<int>();
        animsToJumpTo = new Dictionary<int, int>();
        freezeFrameToJumpTo = new Dictionary<int, int>();
    }

    /// <summary>
    /// Each talking animation can be registered only once, because a second Add with the same key
    /// throws. A freezeFrame of -1 means no freeze frame.
    /// </summary>
    public void AddSpeechAnimEnd(int animationToCheck, int animationToJumpTo, int freezeFrame = -1)
    {
        speechAnimsToCheck.Add(animationToCheck);
        animsToJumpTo.Add(animationToCheck, animationToJumpTo);
        if (freezeFrame != -1)
        {
            freezeFrameToJumpTo.Add(animationToCheck, freezeFrame);
        }
    }

    public void CheckSpeechAnimEnd()
    {
        if (speechAnimsToCheck.Contains(anims.CurrentAnimation))
        {
            var idleAnim = animsToJumpTo[anims.CurrentAnimation];
            // Example: after AddSpeechAnimEnd(3, 0, 2), animation 3 is replaced by animation 0,
            // with 2 passed as its frame and FreezeFrame set to 2. Without a freeze frame it is
            // passed 0 instead.
            if (freezeFrameToJumpTo.ContainsKey(anims.CurrentAnimation))
            {
                var freezeFrame = freezeFrameToJumpTo[anims.CurrentAnimation];
                anims.setAnimation(idleAnim, true, freezeFrame);
                anims.FreezeFrame = freezeFrame;
            }
            else
                anims.setAnimation(idleAnim, true, 0);
        }
    }
}
