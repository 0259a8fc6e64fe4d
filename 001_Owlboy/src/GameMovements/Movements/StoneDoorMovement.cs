/*
 * Runs a stone door with a 15-frame opening animation (0) and a 15-frame closing animation (1),
 * each left at frame 14 when set instantly. The first defined rectangle is the door itself.
 * Optional second and third rectangles are solid only while the door is open, so AddCollisionArea
 * and RemoveCollisionArea swap the two sets. Open and Close play the matching animation, starting
 * a reversal from the mirrored frame, until Deactivate locks the door. Update adds a crash sound
 * and a shake when either animation reaches frame 13.
 */
using System;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class StoneDoorMovement : SpriteAnimator
    {
        /// <summary>
        /// Cleared by Deactivate; nothing in this class sets it back, so after that Open and Close
        /// do nothing.
        /// </summary>
        bool activated = true;

        public StoneDoorMovement(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.SetNewTexture("Levels\\DungeonVellie\\StoneDoor\\", 99, 192, new[] { "spr_StoneDoor_99x192_strip15", "sprStoneDoorClose_99x192_strip15" });
            self.LoadTexture();
            ColorSwap colorSwap;
            // A ColorSwap of -1 keeps the texture's own colors; any other value indexes the
            // level's palettes.
            if (self.ColorSwap != -1)
            {
                colorSwap = level.ColorSwaps[self.ColorSwap];
                self.Recolor(colorSwap);
            }
            self.UpdateOffscreen = true;
            
            self.CreateAnimations(level, 2);
            self.DefineAnimation(15, 0, 0, .08f);
            self.DefineAnimation(15, 0, 0, .08f);

            // args[0] must exist and parse as a boolean; Boolean.Parse throws on anything other
            // than true or false, in any letter case.
            bool initiallyClosed = Boolean.Parse(args[0]);
            if (initiallyClosed)
            {
                if (args.Length > 1)
                {
                    // The flag only needs to exist; its value is not checked.
                    if (level.Flags.ContainsKey(args[1]))
                    {
                        this.OpenInsta();
                    }
                    else
                    {
                        this.AddCollisionArea();
                        self.Animator.setAnimation(1);
                        self.Animator.CurrentFrame = 14;
                    }
                }
                else
                {
                    this.AddCollisionArea();
                    self.Animator.setAnimation(1);
                    self.Animator.CurrentFrame = 14;
                }
            }
            else
            {
                this.OpenInsta();
            }
        }

        public void OpenInsta()
        {
            this.RemoveCollisionArea();
            self.Animator.setAnimation(0);
            self.Animator.CurrentFrame = 14;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // Both directions crash on frame 13, with no in-view check.
            if (self.Animator.CurrentAnimation == 0 && self.Animator.ChangedFrameTo(13))
            {
                AudioManager.PlaySound("DDoorOpenCrash", "rockBlam");
                level.cam.SetWildShake(12, .5f, 3);
            }

            if (self.Animator.CurrentAnimation == 1 && self.Animator.ChangedFrameTo(13))
            {
                AudioManager.PlaySound("DDoorOpenCrash", "rockBlam");
                level.cam.SetWildShake(12, .5f, 3);
            }
        }

        public void Open()
        {
            if (activated)
            {
                // A call while the door is already opening or open does nothing, so repeated calls
                // do not restart the animation or the sound.
                if (self.Animator.CurrentAnimation != 0)
                {
                    this.RemoveCollisionArea();
                    int oldAnim = self.Animator.CurrentAnimation;
                    int oldFrame = self.Animator.CurrentFrame;
                    self.Animator.setAnimation(0);
                    if (oldAnim == 1)
                    {
                        // Reversing mid-close mirrors the frame: a close at frame 5 carries on as
                        // an open from frame 10.
                        int newFrame = 15 - oldFrame;
                        self.Animator.CurrentFrame = newFrame;
                    }
                    self.Animator.active = true;
                    AudioManager.PlaySound("StoneDoorOpen", "sndDoorOpen");
                }
            }
        }

        public void Close()
        {
            if (activated)
            {
                if (self.Animator.CurrentAnimation != 1)
                {
                    // The door's area becomes solid as soon as closing starts, pushing characters
                    // out, rather than when the animation ends.
                    this.AddCollisionArea();
                    int oldAnim = self.Animator.CurrentAnimation;
                    int oldFrame = self.Animator.CurrentFrame;
                    self.Animator.setAnimation(1);
                    if (oldAnim == 0)
                    {
                        int newFrame = 15 - oldFrame;
                        self.Animator.CurrentFrame = newFrame;
                    }
                    self.Animator.active = true;
                    AudioManager.PlaySound("StoneDoorClose", "sndDoorCloseBoulder");
                }
            }
        }

        public void Deactivate()
        {
            this.activated = false;
        }

        public void AddCollisionArea()
        {
            var destRect = self.RealDestRect;
            // A rectangle taller than wide pushes characters left; otherwise it pushes them up.
            Shift s = (destRect.Height > destRect.Width ? Shift.Left : Shift.Up);
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], s, true);
            if (self.definedRectangles.Count > 1)
            {
                level.col.RemoveCollisionArea(self.definedRectangles[1]);
            }
            if (self.definedRectangles.Count > 2)
            {
                level.col.RemoveCollisionArea(self.definedRectangles[2]);
            }
        }

        public void RemoveCollisionArea()
        {
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
            var destRect = self.RealDestRect;
            Shift s = (destRect.Height > destRect.Width ? Shift.Left : Shift.Up);

            // Side rectangles use the same push direction as the door when they become solid.
            if (self.definedRectangles.Count > 1)
            {
                level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[1], s, true);
            }
            if (self.definedRectangles.Count > 2)
            {
                level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[2], s, true);
            }
        }
    }
}
