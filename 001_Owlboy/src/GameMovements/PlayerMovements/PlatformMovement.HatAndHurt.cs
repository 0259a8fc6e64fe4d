/*
 * Positions the hero's hat on every update, turns menu unlocks and coin pickups into pause-screen
 * actions, and applies damage, fire, lightning, poison, stun and shake effects to the hero. It
 * also picks the flying, descending and walking animations, restores collision boxes and drops or
 * throws whatever the hero carries. UpdateHat looks up a per-animation, per-frame offset table
 * driven by the hero's `animator` and writes the result into the shared `hat` sprite. HurtPlayer
 * gates damage through the shared `flashingDelay`, `hurtDelay` and `invincible` state, then calls
 * StunHeroWithSprite or SetAnim and adds death or hurt screens. The stun methods switch this
 * controller off and hand motion to `StunMove`, and RecoverFromStun hands control back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.PlayerMovements
{
    public partial class PlatformMovement :
        AnimationController,
        ISubmergable,
        IInteractive,
        IMolstromGrabbable,
        IGravityCrushable,
        ISpriteWatcher
    {

        /// <summary>
        /// Places the hat relative to `parent` from the hero animator's current animation and
        /// frame. Each case fills `delta_X` (horizontal, mirrored later when flipped), `offSet`
        /// (added to Y), and optionally `angle`, `doFlip` and a hat animation. An animation not
        /// listed falls to `default`, which only sets hat animation 0 and leaves every offset at
        /// zero. A listed animation whose frame has no inner case keeps whatever was assigned
        /// before its inner switch, usually 0.
        /// </summary>
        public void UpdateHat(Sprite parent)
        {
            if (animator.CurrentAnimation == 28 && level.Flags["CurrentHat"] != 0)
            {
                AudioManager.PlaySound("HeroDropHat", "hitWall1");
                level.effects.CreateHitLines(self.X, self.Y - 64, 4);
                hat.DropHat(false);
            }
            // Alpha and visibility are copied on every call, so fades or hiding applied to the
            // hero carry over to the hat. The hat's zOrder stays a fixed 10000 from the hero's.
            hat.sprHat.Alpha = parent.Alpha;
            hat.sprHat.Visible = parent.Visible;
            hat.sprHat.zOrder = parent.zOrder + 10000;
            // Defaults used by any animation or frame that assigns nothing; `angle` is written to
            // the hat at the end of every call, so it drops back to 0 once an animation stops
            // setting it.
            float angle = 0.0f;
            int delta_X = 0;
            int offSet = 0;
            bool doFlip = false;
            switch (animator.CurrentAnimation)
            {
                // Animation 0 sets hat animation 0 with `false` as the second argument. Only
                // frames 6 to 10 shift the hat by -1 in Y; every other frame leaves it on the
                // hero's Y.
                case 0:
                    hat.anims.setAnimation(0, false);
                    switch (animator.CurrentFrame)
                    {
                        case 6:
                            offSet = -1;
                            break;
                        case 7:
                            offSet = -1;
                            break;
                        case 8:
                            offSet = -1;
                            break;
                        case 9:
                            offSet = -1;
                            break;
                        case 10:
                            offSet = -1;
                            break;
                    }
                    break;
                // Animation 1 moves the hat 2 to the side and alternates between Y offset 1 and 0
                // by frame. A frame above 11 matches no case and keeps offset 0.
                case 1:
                    delta_X = 2;
                    hat.anims.setAnimation(0, true, 0);
                    switch (animator.CurrentFrame)
                    {
                        case 2:
                        case 3:
                        case 6:
                        case 7:
                        case 8:
                        case 10:
                        case 11:
                            offSet = 1;
                            break;
                        case 0:
                        case 1:
                        case 4:
                        case 5:
                        case 9:
                            offSet = 0;
                            break;
                    }
                    break;
                // Animation 2 uses one fixed placement for all frames, with no per-frame table.
                case 2:
                    delta_X = 3;
                    offSet = -1;
                    hat.anims.setAnimation(0, true, 0);
                    break;
                // Animation 6 sets no hat animation, so the hat keeps whichever one was set last.
                // The base offset -1 becomes -2 on frames 3 to 7.
                case 6:
                    delta_X = 3;
                    offSet = -1;
                    switch (animator.CurrentFrame)
                    {
                        case 3:
                            offSet = -2;
                            break;
                        case 4:
                            offSet = -2;
                            break;
                        case 5:
                            offSet = -2;
                            break;
                        case 6:
                            offSet = -2;
                            break;
                        case 7:
                            offSet = -2;
                            break;
                    }
                    break;
                // Animations 3 and 7 share one fixed placement: 3 across, -2 in Y.
                case 3:
                case 7:
                    hat.anims.setAnimation(0, true, 0);
                    delta_X = 3;
                    offSet = -2;
                    break;
                // Animation 8 shifts Y by -1 on frames 5 to 8 only; X stays 0.
                case 8:
                    switch (animator.CurrentFrame)
                    {
                        case 5:
                            offSet = -1;
                            break;
                        case 6:
                            offSet = -1;
                            break;
                        case 7:
                            offSet = -1;
                            break;
                        case 8:
                            offSet = -1;
                            break;
                    }
                    break;
                // Animation 9 shifts Y by -1 on frames 1 to 4 only.
                case 9:
                    switch (animator.CurrentFrame)
                    {
                        case 1:
                            offSet = -1;
                            break;
                        case 2:
                            offSet = -1;
                            break;
                        case 3:
                            offSet = -1;
                            break;
                        case 4:
                            offSet = -1;
                            break;
                    }
                    break;
                case 10:
                    // The range check covers frames 0 through 8 inclusive; later frames of
                    // animation 10 keep offset 0.
                    if (animator.CurrentFrame >= 0 && animator.CurrentFrame <= 8)
                    {
                        offSet = -1;
                    }
                    break;
                // Animation 11 only moves the hat across; frames 1 and 2 use 2 and frame 0 uses 1.
                case 11:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 1;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 2;
                            offSet = 0;
                            break;
                        case 2:
                            delta_X = 2;
                            offSet = 0;
                            break;
                    }
                    break;
                case 12:
                    delta_X = 0;
                    offSet = 0;
                    break;
                // Animation 13 starts at zero; frames 9 to 12 lower Y by 1.
                case 13:
                    delta_X = 0;
                    offSet = 0;
                    switch (animator.CurrentFrame)
                    {
                        case 9:
                            delta_X = 0;
                            offSet = -1;
                            break;
                        case 10:
                            delta_X = 0;
                            offSet = -1;
                            break;
                        case 11:
                            delta_X = 0;
                            offSet = -1;
                            break;
                        case 12:
                            delta_X = 0;
                            offSet = -1;
                            break;
                    }
                    break;
                // Animation 20: frame 0 shifts Y by -2 and frame 1 by -1; any later frame stays at
                // 0.
                case 20:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 0;
                            offSet = -2;
                            break;
                        case 1:
                            delta_X = 0;
                            offSet = -1;
                            break;
                    }
                    break;
                case 25:
                    // For frames 0 to 4, hat animation 1 is set and its frame is forced to match
                    // the hero's frame. The `break` inside the `if` leaves the switch early, so
                    // those frames keep `delta_X` 0. From frame 5 on, the hat goes back to
                    // animation 0 and moves 2 across.
                    if (animator.CurrentFrame < 5)
                    {
                        hat.anims.setAnimation(1, false);
                        hat.anims.CurrentFrame = animator.CurrentFrame;
                        break;
                    }
                    delta_X = 2;
                    hat.anims.setAnimation(0, false);
                    break;
                // Animation 26 keeps hat animation 2 frame-locked to the hero's frame, with no
                // offset.
                case 26:
                    {
                        hat.anims.setAnimation(2, false);
                        hat.anims.CurrentFrame = animator.CurrentFrame;
                        break;
                    }
                // Animation 31's table is shifted by a further -2 after the switch. For example,
                // frame 6 gives -5 - 2 = -7, and an unlisted frame such as 9 gives 0 - 2 = -2.
                case 31:
                    delta_X = 3;
                    hat.anims.setAnimation(0, true);
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = 0;
                            break;
                        case 1:
                        case 2:
                        case 3:
                            offSet = -1;
                            break;
                        case 4:
                        case 8:
                            offSet = -2;
                            break;
                        case 5:
                            offSet = -4;
                            break;
                        case 6:
                            offSet = -5;
                            break;
                        case 7:
                            offSet = -3;
                            break;
                    }
                    // This shift applies after the inner switch, so it is added to every frame of
                    // animation 31, including those with no case.
                    offSet -= 2;
                    break;
                // Animation 39 moves the hat in both directions. Frames 2 and 3 reach 5 across and
                // 6 in Y, and frames 5 and 6 swing to -4 across.
                case 39:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 4;
                            offSet = 5;
                            break;
                        case 2:
                        case 3:
                            delta_X = 5;
                            offSet = 6;
                            break;
                        case 4:
                            delta_X = -1;
                            offSet = 1;
                            break;
                        case 5:
                            delta_X = -4;
                            offSet = -2;
                            break;
                        case 6:
                            delta_X = -4;
                            offSet = -1;
                            break;
                    }
                    break;
                // Animation 41 has a 16-frame table (0 to 15). The hat moves up to 3 across and 3
                // in Y during frames 1 to 6, then stays within one pixel of the hero.
                case 41:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = -1;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 2;
                            offSet = 3;
                            break;
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            delta_X = 3;
                            offSet = 3;
                            break;
                        case 6:
                            delta_X = 2;
                            offSet = 3;
                            break;
                        case 7:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 8:
                            delta_X = 0;
                            offSet = -1;
                            break;
                        case 9:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 10:
                            delta_X = -1;
                            offSet = -1;
                            break;
                        case 11:
                            delta_X = -1;
                            offSet = 0;
                            break;
                        case 12:
                            delta_X = -1;
                            offSet = -1;
                            break;
                        case 13:
                            delta_X = -1;
                            offSet = 0;
                            break;
                        case 14:
                        case 15:
                            delta_X = 0;
                            offSet = 0;
                            break;
                    }
                    break;
                // Animation 42: frames 1 and 2 push the hat out to (2, 2) and (2, 3), then frames
                // 3 to 7 pull it to -1 or -2 in Y with no horizontal shift.
                case 42:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 2;
                            offSet = 2;
                            break;
                        case 2:
                            delta_X = 2;
                            offSet = 3;
                            break;
                        case 3:
                            delta_X = 0;
                            offSet = -1;
                            break;
                        case 4:
                            delta_X = 0;
                            offSet = -2;
                            break;
                        case 5:
                        case 6:
                        case 7:
                            delta_X = 0;
                            offSet = -1;
                            break;
                    }
                    break;
                // Animation 44 ramps the offset from (0, 0) on frame 0 to (6, 10) by frame 4, and
                // holds it through frame 9.
                case 44:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 1;
                            offSet = 0;
                            break;
                        case 2:
                            delta_X = 4;
                            offSet = 5;
                            break;
                        case 3:
                            delta_X = 5;
                            offSet = 8;
                            break;
                        case 4:
                            delta_X = 6;
                            offSet = 10;
                            break;
                        case 5:
                            delta_X = 6;
                            offSet = 10;
                            break;
                        case 6:
                            delta_X = 6;
                            offSet = 10;
                            break;
                        case 7:
                            delta_X = 6;
                            offSet = 10;
                            break;
                        case 8:
                            delta_X = 6;
                            offSet = 10;
                            break;
                        case 9:
                            delta_X = 6;
                            offSet = 10;
                            break;
                    }
                    break;
                // Animation 45 starts at (4, 6) on frame 0 and snaps to (1, 0) on frame 1; later
                // frames stay at (0, 0).
                case 45:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 4;
                            offSet = 6;
                            break;
                        case 1:
                            delta_X = 1;
                            offSet = 0;
                            break;
                    }
                    break;
                // Animation 46 uses 1 across on every frame except frame 0, which is reset to (0,
                // 0).
                case 46:
                    delta_X = 1;
                    offSet = 0;
                    if (animator.CurrentFrame == 0)
                    {
                        delta_X = 0;
                        offSet = 0;
                    }
                    break;
                // Animations 47, 48 and 49 each use the same fixed (1, 0) placement.
                case 47:
                    delta_X = 1;
                    offSet = 0;
                    break;
                case 48:
                    delta_X = 1;
                    offSet = 0;
                    break;
                case 49:
                    delta_X = 1;
                    offSet = 0;
                    break;
                // Animation 50 eases out from (0, 0) to (2, 2) over frames 0 to 3. Animations 51
                // and 52 then hold (2, 2), and animation 53 steps back to (1, 1) by frame 2.
                case 50:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 1;
                            offSet = 0;
                            break;
                        case 2:
                            delta_X = 2;
                            offSet = 1;
                            break;
                        case 3:
                            delta_X = 2;
                            offSet = 2;
                            break;
                    }
                    break;
                case 51:
                case 52:
                    delta_X = 2;
                    offSet = 2;
                    break;
                case 53:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 2;
                            offSet = 2;
                            break;
                        case 1:
                            delta_X = 2;
                            offSet = 2;
                            break;
                        case 2:
                            delta_X = 1;
                            offSet = 1;
                            break;
                    }
                    break;
                // Animation 54 shifts Y by -1 on frame 1 only. Animation 55 moves 1 across from
                // frame 1 onward, and 56 and 57 always do.
                case 54:
                    if (animator.CurrentFrame == 1)
                    {
                        offSet = -1;
                    }
                    break;
                case 55:
                    if (animator.CurrentFrame >= 1)
                    {
                        delta_X = 1;
                    }
                    break;
                case 56:
                case 57:
                    delta_X = 1;
                    break;
                // Animation 58 leaves the offsets at zero apart from frame 1. From frame 2 on it
                // switches the hat to animation 2: first with the two-argument call, then with 1
                // as the third argument on frames 3 to 8.
                case 58:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            break;
                        case 1:
                            delta_X = 1;
                            break;
                        case 2:
                            hat.anims.setAnimation(2, true);
                            break;
                        case 3:
                            hat.anims.setAnimation(2, true, 1);
                            break;
                        case 4:
                            hat.anims.setAnimation(2, true, 1);
                            break;
                        case 5:
                            hat.anims.setAnimation(2, true, 1);
                            break;
                        case 6:
                            hat.anims.setAnimation(2, true, 1);
                            break;
                        case 7:
                            hat.anims.setAnimation(2, true, 1);
                            break;
                        case 8:
                            hat.anims.setAnimation(2, true, 1);
                            break;
                    }
                    break;
                // Animation 66 always moves 4 across, and Y swings between -2 and 3 by frame.
                case 66:
                    delta_X = 4;
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = 2;
                            break;
                        case 1:
                            offSet = 1;
                            break;
                        case 2:
                            offSet = -2;
                            break;
                        case 3:
                            offSet = -1;
                            break;
                        case 4:
                            offSet = 3;
                            break;
                    }
                    break;
                // On frames 0 and 1 of animation 67, `doFlip` makes the hat face opposite to the
                // hero and sits it 3 to the other side. Frame 1 also switches the hat to animation
                // 2 with 5 as the third argument, and frame 2 puts it back on animation 0.
                case 67:
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            doFlip = true;
                            delta_X = -3;
                            offSet = 2;
                            break;
                        case 1:
                            doFlip = true;
                            delta_X = -3;
                            offSet = 2;
                            hat.anims.setAnimation(2, true, 5);
                            break;
                        case 2:
                            delta_X = 2;
                            offSet = -2;
                            hat.anims.setAnimation(0);
                            break;
                        case 3:
                            delta_X = 2;
                            offSet = -1;
                            break;
                        case 4:
                            delta_X = 2;
                            offSet = 3;
                            break;
                    }
                    break;
                // Animation 73 presets (3, -3) for frames past 7, looks up the table, then adds 2
                // to Y. For example, frame 1 gives 6 across and -4 + 2 = -2 in Y.
                case 73:
                    offSet = -3;
                    delta_X = 3;
                    hat.anims.setAnimation(0, true);
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = -4;
                            delta_X = 4;
                            break;
                        case 1:
                            offSet = -4;
                            delta_X = 6;
                            break;
                        case 2:
                            offSet = -3;
                            delta_X = 6;
                            break;
                        case 3:
                            offSet = -2;
                            delta_X = 5;
                            break;
                        case 4:
                            offSet = -1;
                            delta_X = 5;
                            break;
                        case 5:
                            offSet = -1;
                            delta_X = 5;
                            break;
                        case 6:
                            offSet = -3;
                            delta_X = 5;
                            break;
                        case 7:
                            offSet = -4;
                            delta_X = 4;
                            break;
                    }
                    offSet += 2;
                    break;
                // Animations 68 and 74 share a table and also add 2 afterwards. For example, frame
                // 2 gives 4 across and -3 + 2 = -1, and any frame past 7 keeps the preset (3, -3 +
                // 2 = -1).
                case 68:
                case 74:
                    offSet = -3;
                    delta_X = 3;
                    hat.anims.setAnimation(0, true);
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = -4;
                            delta_X = 3;
                            break;
                        case 1:
                            offSet = -4;
                            delta_X = 3;
                            break;
                        case 2:
                            offSet = -3;
                            delta_X = 4;
                            break;
                        case 3:
                            offSet = -3;
                            delta_X = 4;
                            break;
                        case 4:
                            offSet = -3;
                            delta_X = 4;
                            break;
                        case 5:
                            offSet = -3;
                            delta_X = 3;
                            break;
                        case 6:
                            offSet = -3;
                            delta_X = 3;
                            break;
                        case 7:
                            offSet = -3;
                            delta_X = 3;
                            break;
                    }
                    offSet += 2;
                    break;
                // In animations 69 and 75, frames 0 and 1 mirror the hat against the hero and
                // place it 6 and 2 to the opposite side. Frames 1 and 2 keep the preset -3 in Y,
                // and no horizontal preset exists, so frames past 8 sit at X offset 0.
                case 69:
                case 75:
                    {
                        offSet = -3;
                        hat.anims.setAnimation(0, true);
                        switch (animator.CurrentFrame)
                        {
                            case 0:
                                delta_X = -6;
                                offSet = -2;
                                doFlip = true;
                                break;
                            case 1:
                                delta_X = -2;
                                doFlip = true;
                                break;
                            case 2:
                                delta_X = 2;
                                break;
                            case 3:
                                delta_X = 4;
                                offSet = -1;
                                break;
                            case 4:
                                delta_X = 4;
                                offSet = -1;
                                break;
                            case 5:
                                delta_X = 4;
                                offSet = -1;
                                break;
                            case 6:
                                delta_X = 3;
                                offSet = -1;
                                break;
                            case 7:
                                delta_X = 3;
                                offSet = -1;
                                break;
                            case 8:
                                delta_X = 3;
                                offSet = -1;
                                break;
                        }
                        break;
                    }
                // Animations 70 and 76 preset 3 across and subtract 2 from Y after the table. For
                // example, frame 7 gives 1 - 2 = -1 with 3 across, and frame 2 gives -2 - 2 = -4
                // with 0 across.
                case 70:
                case 76:
                    delta_X = 3;
                    hat.anims.setAnimation(0, true);
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = 0;
                            break;
                        case 1:
                            offSet = 0;
                            break;
                        case 2:
                            offSet = -2;
                            delta_X = 0;
                            break;
                        case 3:
                            offSet = -2;
                            delta_X = 0;
                            break;
                        case 4:
                            offSet = -2;
                            delta_X = 1;
                            break;
                        case 5:
                            offSet = -1;
                            delta_X = 1;
                            break;
                        case 6:
                            offSet = 0;
                            delta_X = 3;
                            break;
                        case 7:
                            offSet = 1;
                            break;
                    }
                    offSet -= 2;
                    break;
                // Animations 71 and 77 always move 3 across. Y changes by frame with no adjustment
                // after the table, and frames past 5 stay at 0.
                case 71:
                case 77:
                    delta_X = 3;
                    hat.anims.setAnimation(0, true);
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = -2;
                            break;
                        case 1:
                            offSet = -3;
                            break;
                        case 2:
                        case 3:
                        case 4:
                            offSet = 0;
                            break;
                        case 5:
                            offSet = -1;
                            break;
                    }
                    break;
                // Animation 72 always moves 4 across, and 1 is subtracted from Y after the table.
                // For example, frame 3 gives 2 - 1 = 1, and an unlisted frame gives -1.
                case 72:
                    delta_X = 4;
                    hat.anims.setAnimation(0, true);
                    switch (animator.CurrentFrame)
                    {
                        case 0:
                            offSet = 0;
                            break;
                        case 1:
                            offSet = -1;
                            break;
                        case 2:
                            offSet = 1;
                            break;
                        case 3:
                            offSet = 2;
                            break;
                        case 4:
                            offSet = 0;
                            break;
                        case 5:
                            offSet = -1;
                            break;
                        case 6:
                            offSet = 1;
                            break;
                        case 7:
                            offSet = 2;
                            break;
                    }
                    offSet--;
                    break;
                // On frames 0 to 2 of animation 80, the hat is placed far from the hero and
                // rotated. Frame 0 uses 90 degrees, frame 1 uses 180 degrees at 78 above, and
                // frame 2 uses 270 degrees; the angles are converted by Geometry.Rad. Frames 3 to
                // 7 return to small offsets with angle 0.
                case 80:
                    {
                        angle = 0.0f;
                        hat.anims.setAnimation(0, true);
                        switch (animator.CurrentFrame)
                        {
                            case 0:
                                delta_X = -28;
                                offSet = -40;
                                angle = Geometry.Rad(90f);
                                break;
                            case 1:
                                delta_X = 0;
                                offSet = -78;
                                angle = Geometry.Rad(180f);
                                break;
                            case 2:
                                delta_X = 40;
                                offSet = -40;
                                angle = Geometry.Rad(270f);
                                break;
                            case 3:
                                delta_X = 2;
                                offSet = -1;
                                break;
                            case 4:
                                delta_X = 3;
                                offSet = 0;
                                break;
                            case 5:
                                delta_X = 5;
                                offSet = 1;
                                break;
                            case 6:
                                delta_X = 4;
                                offSet = 0;
                                break;
                            case 7:
                                delta_X = 3;
                                offSet = -1;
                                break;
                        }
                        // The angle is negated when the hero is flipped, mirroring the rotation;
                        // `delta_X` is mirrored separately after the switch.
                        angle = (this.self.IsFlipped ? -angle : angle);
                        break;
                    }
                // Animation 81 follows animation 80's rotating placement, but frame 0 sits at -27
                // instead of -28, frames 3 to 5 use their own offsets, and no hat animation is
                // set.
                case 81:
                    {
                        angle = 0.0f;
                        switch (animator.CurrentFrame)
                        {
                            case 0:
                                delta_X = -27;
                                offSet = -40;
                                angle = Geometry.Rad(90f);
                                break;
                            case 1:
                                delta_X = 0;
                                offSet = -78;
                                angle = Geometry.Rad(180f);
                                break;
                            case 2:
                                delta_X = 40;
                                offSet = -40;
                                angle = Geometry.Rad(270f);
                                break;
                            case 3:
                                delta_X = 4;
                                offSet = -1;
                                break;
                            case 4:
                                delta_X = 4;
                                offSet = -1;
                                break;
                            case 5:
                                delta_X = 5;
                                offSet = 0;
                                break;
                        }
                        angle = (this.self.IsFlipped ? -angle : angle);
                        break;
                    }
                // Animation 82 reads its frame from `this.self.Animator` rather than `animator`.
                // Frames 2 to 4 switch the hat to animation 2, using 7 as the third argument on
                // frames 3 and 4, and frame 5 returns it to animation 0.
                case 82:
                    switch (this.self.Animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 1:
                            delta_X = 0;
                            offSet = 0;
                            break;
                        case 2:
                            delta_X = -3;
                            offSet = 0;
                            hat.anims.setAnimation(2, true);
                            break;
                        case 3:
                            delta_X = -1;
                            offSet = 0;
                            hat.anims.setAnimation(2, true, 7);
                            break;
                        case 4:
                            delta_X = -1;
                            offSet = 0;
                            hat.anims.setAnimation(2, true, 7);
                            break;
                        case 5:
                            delta_X = 0;
                            offSet = 1;
                            hat.anims.setAnimation(0, true);
                            break;
                        case 6:
                            delta_X = 0;
                            offSet = 0;
                            break;
                    }
                    break;
                // Animation 83 presets -3 in Y, which only frames past 6 keep. From frame 4 on,
                // the hat moves 3 to the other side.
                case 83:
                    offSet = -3;
                    switch (this.self.Animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 3;
                            offSet = -1;
                            break;
                        case 1:
                            delta_X = 3;
                            offSet = 0;
                            break;
                        case 2:
                            delta_X = 3;
                            offSet = -1;
                            break;
                        case 3:
                            delta_X = 1;
                            offSet = -3;
                            break;
                        case 4:
                            delta_X = -3;
                            offSet = -3;
                            break;
                        case 5:
                            delta_X = -3;
                            offSet = -4;
                            break;
                        case 6:
                            delta_X = -3;
                            offSet = -4;
                            break;
                    }
                    break;
                // Animation 84 moves 2 across on frames 0 to 2 with no vertical offset.
                case 84:
                    offSet = 0;
                    switch (this.self.Animator.CurrentFrame)
                    {
                        case 0:
                            delta_X = 2;
                            break;
                        case 1:
                            delta_X = 2;
                            offSet = 0;
                            break;
                        case 2:
                            delta_X = 2;
                            offSet = 0;
                            break;
                    }
                    break;
                default:
                    hat.anims.setAnimation(0, true);
                    break;
            }
            // Horizontal offsets are stored for the unflipped hero and mirrored here. For example,
            // `delta_X` 3 becomes -3 when the parent sprite is drawn flipped horizontally.
            if (parent.flipped == SpriteEffects.FlipHorizontally)
                delta_X = -delta_X;
            // The hero's own `offsetY` is added after the table, so any vertical offset applied to
            // the hero moves the hat by the same amount.
            offSet += this.self.offsetY;
            this.hat.sprHat.X = parent.X + delta_X;
            this.hat.sprHat.Y = parent.Y + offSet;
            this.hat.sprHat.angle = angle;
            // Normally the hat faces the same way as the hero; `doFlip` inverts that for the
            // frames that set it.
            if (doFlip)
                this.hat.sprHat.IsFlipped = !parent.IsFlipped;
            else
                this.hat.sprHat.IsFlipped = parent.IsFlipped;
            // Counts calls to this method, which is one per call, not per frame of time.
            ++this.hat.TimeEquipped;
        }

        /// <summary>
        /// Routes the item name to OpenMenu's `unlockedItem` argument, with no gunner, teleporter
        /// or coin menu.
        /// </summary>
        public void UnlockItem(string itemName)
        {
            OpenMenu(null, false, itemName, false, false);
        }

        /// <summary>
        /// Opens the menu with only `unlockBigCoin` set, so the controller's big-coin count goes up
        /// by one.
        /// </summary>
        public void GetBigCoin()
        {
            OpenMenu(null, false, null, false, true);
        }

        /// <summary>
        /// Opens the pause screen and applies at most one of each unlock kind. `gotSomething` is
        /// true when any unlock or the coin menu is requested and is passed to GetPauseMenuState.
        /// `showCoinMenu` then overrides the state it returns. Unlocks are applied only if
        /// OpenPauseScreen returns a controller; a gunner and an item both go through the same
        /// Unlock call.
        /// </summary>
        public void OpenMenu(string unlockedGunner = null, bool unlockedTeleporter = false, string unlockedItem = null, bool showCoinMenu = false, bool unlockBigCoin = false)
        {
            bool gotSomething = (unlockBigCoin || unlockedGunner != null || unlockedTeleporter || unlockedItem != null || showCoinMenu);
            PauseMenuState pauseMenuState = GetPauseMenuState(false, gotSomething);
            if (showCoinMenu)
            {
                pauseMenuState = PauseMenuState.CoinMenu;
            }
            PauseScreenController pauseScreenController = OpenPauseScreen(pauseMenuState);
            if (pauseScreenController != null)
            {
                if (unlockBigCoin)
                {
                    pauseScreenController.IncrementBigCoins();
                }
                if (unlockedGunner != null)
                {
                    pauseScreenController.Unlock(unlockedGunner);
                }
                if (unlockedItem != null)
                {
                    pauseScreenController.Unlock(unlockedItem);
                }
                if (unlockedTeleporter)
                {
                    pauseScreenController.UnlockTeleporter();
                }
            }
            // Both cooldowns are set to 5 even when no pause screen controller was returned.
            this.attackCooldown = 5;
            this.pauseMenuCooldown = 5;
        }

        /// <summary>
        /// Builds a new Rectangle from the four fields of `r`; RestoreOriginalCollision uses it
        /// when resetting the collision detectors.
        /// </summary>
        private Rectangle copyRect(Rectangle r)
        {
            return new Rectangle(r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// The base restore runs first, then `useCustomAnimation` is cleared before
        /// PlayIdleAnimation, so the idle animation is chosen with custom animation switched off.
        /// </summary>
        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            useCustomAnimation = false;
            PlayIdleAnimation();
        }

        /// <summary>
        /// Inside this method `level` is the string parameter, not the level field. The C# string
        /// `==` compares ordinally and is case-sensitive.
        /// </summary>
        public bool IsInLevel(string level)
        {
            return GameInfo.levelName == level;
        }

        /// <summary>
        /// Applies `dmg` and returns true only when health was actually reduced. It returns false
        /// during exit, when blocked by invincibility or a hurt timer, when a fire animator is
        /// already running, when `dmg` is zero or less, or when health is already zero or less.
        /// </summary>
        public bool HurtPlayer(
            int dmg, 
            bool setHurtAnimation = true, 
            bool ignoreHurtDelay = false, 
            bool activateHurtScreen = true, 
            int defaultFlashingDelay = 30, 
            TextureSprite other = null, 
            int hurtDelay = 30, 
            int fireDamage = 0, 
            int lightningDamage = 0, 
            int hurtScreenDelay = 0, 
            bool dontKill = false, 
            string hurtSound = "sndHit", 
            bool mustKill = false)
        {

            // Nothing is applied while the main game frame is exiting.
            if (level.MainGameFrame.IsExiting)
            {
                return false;
            }

            // `&&` binds tighter than `||`, so `mustKill` alone makes the hit land even when
            // invincible. Otherwise the hero must not be invincible, `flashingDelay` must have run
            // down to zero or less, and the `hurtDelay` field (not the parameter) must not be
            // positive.
            bool hurt = mustKill || !invincible && flashingDelay <= 0 && !(this.hurtDelay > 0);
            


            // `ignoreHurtDelay` skips both timers but still respects invincibility, unlike
            // `mustKill`.
            if (ignoreHurtDelay && !invincible)
            {
                hurt = true;
            }
            
            bool gotOtherAnimator_Fire_Lightning = false;

            if (hurt)
            {
                // Fire is checked before lightning, so when both amounts are positive only fire is
                // handled. A second fire hit while HeroIgniteMovement is already attached returns
                // false with no damage at all.
                if (fireDamage > 0)
                {
                    if (!self.TryGetAnimator<HeroIgniteMovement>().HasValue)
                    {
                        AudioManager.PlaySound("HeroIgnoreHero", "Flame");
                        self.AddAnimator(new HeroIgniteMovement(level, self, this));
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (lightningDamage > 0)
                {
                    // A lightning hit attaches HeroLightningMovement once. If it is already
                    // attached, the hit still goes on to damage, but the fall animation and hurt
                    // screen are forced and the flashing window becomes 60.
                    if (!self.TryGetAnimator<HeroLightningMovement>().HasValue)
                    {
                        AudioManager.PlaySound("HeroSparkHero", "crush2");
                        self.AddAnimator(new HeroLightningMovement(level, self, this));
                    }
                    else
                    {
                        setHurtAnimation = true;
                        ignoreHurtDelay = false;
                        activateHurtScreen = true;
                        defaultFlashingDelay = 60;
                    }
                }
            }

            // Health must be above zero before the hit, so a hero already at zero or less takes no
            // further damage and this returns false.
            if (!gotOtherAnimator_Fire_Lightning && dmg > 0 && hurt && level.CurrentPlayerInfo.currentHealth > 0)
            {
                // Starts the flashing window; until it runs down, the check above rejects new hits
                // unless `ignoreHurtDelay` or `mustKill` is set.
                this.flashingDelay = defaultFlashingDelay;
                // When wearing "HAT_GAWKMASK", the hit costs the mask. A mask sprite is spawned 32
                // above the hero; it rises with vspeed -3.5 against gravity 0.1, starts fading at
                // 0.05 per step after a 30-step delay, and is kept 20000 above the hero in depth.
                // The hat then reverts to `previousHat`.
                if (level.equippedHat == "HAT_GAWKMASK")
                {
                    TextureSprite textureSprite = new TextureSprite(_spriteHandler, "sprMaskGawk_32x32", true, 0, 0, -1, SpriteEffects.None);
                    textureSprite.SpriteRenderer.loadTexture();
                    textureSprite.setOriginBottom();
                    textureSprite.X = self.X;
                    textureSprite.Y = self.Y - 32;
                    level.spriteLayer.AddSprite(textureSprite);
                    ParticleMovement particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
                    particleMovement.vspeed = -3.5f;
                    particleMovement.gravity = 0.1f;
                    textureSprite.AddAnimator(particleMovement);
                    FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(_spriteHandler, 0.05f, textureSprite);
                    fadeOutAndDestroy.delaySteps = 30;
                    textureSprite.AddAnimator(fadeOutAndDestroy);
                    textureSprite.AddAnimator(new DepthMovement(_spriteHandler, self.zOrder + 20000));
                    AudioManager.PlaySound("HeroLoseHat", "sndCrack");
                    hat.SetHat(previousHat);
                }
                // Health can go below zero. For example, health 2 and dmg 5 leaves -3, which takes
                // the death branch below.
                level.CurrentPlayerInfo.currentHealth -= dmg;
                // The `hurtDelay` field takes the parameter's value; while it is positive,
                // gravity's force is reset to zero at the moment of the hit.
                this.hurtDelay = hurtDelay;
                if (this.hurtDelay > 0)
                {
                    gravity.force = 0f;
                }

                // When a source sprite is given and the hero is not locked to a carried sprite,
                // the hero is knocked back by that sprite. Otherwise a fall animation is chosen by
                // state: carrying, then flying, then plain fall.
                if (setHurtAnimation)
                {
                    if (other != null && !LockedToCarryingSprite)
                    {
                        // A running HeroPullMove is ended by releasing its grab, reactivating this
                        // controller, movement and gravity, clearing custom animation, removing it
                        // from the animator list, and making the crosshair fully opaque again.
                        var HeroPull = self.TryGetAnimator<HeroPullMove>();
                        if (HeroPull.HasValue)
                        {
                            var HeroPullMove = HeroPull.Value;
                            HeroPullMove.ReleaseGrab();
                            base.active = true;
                            EnableMovement("any", true);
                            gravity.active = true;
                            useCustomAnimation = false;
                            self.SpriteAnimators.Remove(HeroPullMove);
                            level.cam.CrossHairSprite.Alpha = 1f;
                        }

                        if (level.Flags["CurrentHat"] != 0)
                        {
                            // Passes true when the source sprite is to the right of the hero.
                            hat.DropHat(other.X > this.self.X);
                        }
                        StunHeroWithSprite(other);
                    }
                    else if (isCarrying)
                    {
                        SetAnim(Anim.fall_carry, true);
                    }
                    else if (IsFlying)
                    {
                        SetAnim(Anim.fall_straight, true);
                    }
                    else
                    {
                        SetAnim(Anim.fall, true);
                    }
                }
                

                // Death is entered only once through the `dead` flag. Hero and camera positions
                // are saved to GameInfo before the death screen is added. With `dontKill`, health
                // stays at zero or below with no death screen, and later calls are refused by the
                // health check.
                if (level.CurrentPlayerInfo.currentHealth <= 0)
                {
                    if (!dead && !dontKill)
                    {
                        dead = true;
                        GameInfo.heroPos = new Vector2(self.X, self.Y);
                        GameInfo.cameraPos = new Vector2(level.cam.x, level.cam.y);
                        screenManager.AddScreen(new DeathScreen(level, deathEffect), -1);
                    }
                }
                else if (!DeactivateHurtScreen)
                {
                    if (GamedevUtility.Utility.IsNotNull(hurtSound))
                    {
                        AudioManager.PlaySound("HeroHurtSound", hurtSound);
                    }
                    if (activateHurtScreen)
                    {
                        screenManager.AddScreen(new HurtScreen(level, 3f, 0f, hurtScreenDelay), -1);
                    }
                }
                // Returns true for every hit that reduced health, including a lethal one.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attaches a HeroPoisonMovement with the given damage per step and step count. If one is
        /// already attached, only its step count is renewed, and `dmgPerStep` from this call is not
        /// passed on.
        /// </summary>
        public void SetPoison(int dmgPerStep = 3, int steps = 5)
        {
            GamedevUtility.Option<HeroPoisonMovement> poisonMove = self.TryGetAnimator<HeroPoisonMovement>();
            if (!poisonMove.HasValue)
            {
                AudioManager.PlaySound("HeroPoisonHero", "crush2");
                self.AddAnimator(new HeroPoisonMovement(level, self, this, dmgPerStep, steps));
            }
            else
            {
                poisonMove.Value.RenewPoison(steps);
            }
        }

        /// <summary>
        /// Switches the shake off without clearing its values; it does nothing when no ShakeMove
        /// exists.
        /// </summary>
        public void StopShake()
        {
            if (ShakeMove != null)
            {
                ShakeMove.active = false;
            }
        }

        /// <summary>
        /// Shake requests are ignored while a stun is active; a missing StunMove counts as not
        /// stunned. ShakeMove is used directly here, so it must be set.
        /// </summary>
        public void SetShake(float shakeX, float shakeY)
        {
            if (StunMove == null || !StunMove.active)
            {
                ShakeMove.SetShake(shakeX, shakeY);
            }
        }

        /// <summary>
        /// Follows SetShake's gating and passes `randomOffset` through to ShakeMove.SetShakeAmount.
        /// </summary>
        public void SetShakeAmount(float shakeX, float shakeY, bool randomOffset = true)
        {
            if (StunMove == null || !StunMove.active)
            {
                ShakeMove.SetShakeAmount(shakeX, shakeY, randomOffset);
            }
        }

        /// <summary>
        /// Knocks the hero back from `other`: this controller is switched off and StunMove takes
        /// over with a velocity derived from that sprite. Gravity is switched on, flying stops and
        /// horizontal speed is zeroed, and StunMove must not be null. A carried item with
        /// PickUpItem is dropped at 225 degrees, or 315 when `other` is to the left, with its speed
        /// cap set to 6; otherwise Drop() runs.
        /// </summary>
        public void StunHeroWithSprite(TextureSprite other)
        {
            SetAnim("fall", false);
            active = false;
            StunMove.active = true;
            StunMove.SetVelocity(other, 0f);
            gravity.active = true;
            IsFlying = false;
            horizontalSpeed = 0f;
            if (CarryingSprite != null)
            {
                PickUpItem pickUpItem = CarryingSprite.GetAnimator<PickUpItem>();
                if (pickUpItem != null)
                {
                    int deg = 225;
                    if ((double)other.X < self.X)
                    {
                        deg = 315;
                    }
                    pickUpItem.SpeedMax = 6f;
                    pickUpItem.Drop(GamedevUtility.Utility.ToRadians(deg), true, 1f, false);
                    return;
                }
                Drop();
            }
        }

        /// <summary>
        /// Converts the velocity to an angle in degrees and a speed before calling StunHero. For
        /// example, velocity (3, 4) gives speed 5.
        /// </summary>
        public void StunHeroWithVelocity(Vector2 velocity)
        {
            float deg = Geometry.Deg(Geometry.GetAngle(velocity));
            float speed = velocity.Length();
            StunHero(deg, speed);
        }

        /// <summary>
        /// Before the knockback, any active dive, dive faint or descend move is ended, and the
        /// faint and descend animators are removed. This keeps them from competing with StunMove,
        /// which then gets `angle` and `speed` directly. A carried PickUpItem is dropped near
        /// `angle`, offset by 10 minus Randomize(20). For example, angle 90 with a Randomize result
        /// of 5 gives 95 degrees.
        /// </summary>
        public void StunHero(float angle, float speed)
        {
            if (DiveMove != null && DiveMove.active)
            {
                level.heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.NormalFocus);
                DiveMove.active = false;
                HideSpeedlines();
            }
            Option<HeroDiveFaint> diveFaint = self.TryGetAnimator<HeroDiveFaint>();
            if (diveFaint.HasValue)
            {
                diveFaint.Value.RestoreHeroControl();
                self.RemoveAnimator<HeroDiveFaint>();
            }
            Option<HeroDecendMove> heroDecend = self.TryGetAnimator<HeroDecendMove>();
            if (heroDecend.HasValue)
            {
                heroDecend.Value.Recover();
                self.RemoveAnimator<HeroDecendMove>();
            }
            SetAnim("fall", false);
            active = false;
            StunMove.active = true;
            StunMove.SetVelocity(angle, speed);
            gravity.active = true;
            IsFlying = false;
            horizontalSpeed = 0f;
            if (CarryingSprite != null)
            {
                PickUpItem pickUpItem = CarryingSprite.GetAnimator<PickUpItem>();
                if (pickUpItem != null)
                {
                    float Degree = angle + 10f - GamedevUtility.Utility.Randomize(20);
                    pickUpItem.SpeedMax = 6f;
                    pickUpItem.Drop(GamedevUtility.Utility.ToRadians(Degree), true, 1f, false);
                    return;
                }
                Drop();
            }
        }

        /// <summary>
        /// Hands the current input to StunMove, which decides how the hero leaves the stun.
        /// </summary>
        public void RecoverFromStun()
        {
            StunMove.PerformRecover(input);
        }

        /// <summary>
        /// Reads the carried sprite's collision rectangle, so a sprite must be carried when this is
        /// called.
        /// </summary>
        public Rectangle GetCarryingSpriteRect()
        {
            return carryingSprite.collisionRect;
        }

        /// <summary>
        /// While carrying, fly_carry is restarted whenever it is not playing or has finished.
        /// Otherwise fly is restarted under the same condition, except when flyIdle is playing,
        /// which is left running.
        /// </summary>
        public override void PlayFlyingAnimation()
        {
            if (isCarrying)
            {
                if ((animator.CurrentAnimation == Anim.fly_carry && animator.AnimationFinished) ||
                    (animator.CurrentAnimation != Anim.fly_carry))
                {
                    SetAnim(Anim.fly_carry, true);
                    return;
                }
            }
            else if ((animator.CurrentAnimation == Anim.fly && animator.AnimationFinished) ||
                animator.CurrentAnimation != Anim.fly)
            {
                if (animator.CurrentAnimation != Anim.flyIdle)
                {
                    SetAnim(Anim.fly, true);
                }
            }
        }

        /// <summary>
        /// When coming from fly or fly_carry, the switch to a descend animation waits until the
        /// current flap is back on frame 0. From any other animation, the switch is immediate
        /// unless the matching descend animation is already playing.
        /// </summary>
        public override void PlayDescendAnimation()
        {
            if (isCarrying)
            {
                if (animator.CurrentAnimation == Anim.fly || animator.CurrentAnimation == Anim.fly_carry)
                {
                    if (animator.CurrentFrame == 0)
                    {
                        SetAnim(Anim.descend_carry, true);
                    }
                }
                else if (animator.CurrentAnimation != Anim.descend_carry)
                {
                    SetAnim(Anim.descend_carry, true);
                    return;
                }
            }
            else if (animator.CurrentAnimation == Anim.fly || animator.CurrentAnimation == Anim.fly_carry)
            {
                if (animator.CurrentFrame == 0)
                {
                    SetAnim(Anim.descend, true);
                }
            }
            else if (animator.CurrentAnimation != Anim.descend)
            {
                SetAnim(Anim.descend, true);
            }
        }

        /// <summary>
        /// The base logic runs first. When collision flag 3 is set, the run animation is chosen by
        /// mood with the speed restored if the hero is not walking, and the walk animation by mood
        /// if it is. `useCustomAnimation` ends up true on every path.
        /// </summary>
        public override void PlayWalkingAnimation()
        {
            base.PlayWalkingAnimation();
            if (gravity.collision[3])
            {
                if (!Walking)
                {
                    animator.restoreAnimationSpeed();
                    RunAnimationByMood();
                    useCustomAnimation = true;
                    return;
                }
                WalkAnimationByMood();
                useCustomAnimation = true;
                return;
            }
            useCustomAnimation = true;
        }

        /// <summary>
        /// Copies the four saved rectangles back into the gravity detectors in the order bottom,
        /// left, right, top, so `originalCollision` needs at least four entries.
        /// </summary>
        public void RestoreOriginalCollision()
        {
            gravity.detectorBottom = copyRect(originalCollision[0]);
            gravity.detectorLeft = copyRect(originalCollision[1]);
            gravity.detectorRight = copyRect(originalCollision[2]);
            gravity.detectorTop = copyRect(originalCollision[3]);
        }

        /// <summary>
        /// Checks every animator on the carried sprite. A PickUpNPC is dropped at once and an
        /// ICarryItem is thrown at GetThrowAngle, and each match clears `carryingSprite` and plays
        /// the throw animation. The `foreach` list was read before the loop, so clearing the field
        /// does not stop the loop.
        /// </summary>
        public void DropItem()
        {
            if (carryingSprite != null)
            {
                foreach (SpriteAnimator spriteAnimator in carryingSprite.SpriteAnimators)
                {
                    PickUpNPC pickUpNPC = spriteAnimator as PickUpNPC;
                    
                    if (pickUpNPC != null)
                    {
                        pickUpNPC.DropNow();
                        carryingSprite = null;
                        PlayThrowAnimation();
                    }
                    ICarryItem bag = spriteAnimator as ICarryItem;
                    if (bag != null)
                    {
                        Rad angle = GetThrowAngle();
                        bag.Throw(angle);
                        carryingSprite = null;
                        PlayThrowAnimation();
                    }
                }
            }
            // `flyDelay` is set to 60 on every call, even when nothing was carried.
            flyDelay = 60;
        }
    }
}
