/*
 * Runs a door that opens and closes by playing one of two nine-frame animations on a fixed
 * texture. It toggles its collision rectangle and, when a close begins, pushes characters aside.
 * It starts closed, and opens at once if the first argument is "true" or if a level flag named by
 * the second argument equals the number in the third. Callers can open it directly or build up an
 * open factor. FailOpen plays an error cue, shakes the door and tints it red, and Update fades the
 * tint back.
 */
using GamedevUtility;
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
    public class SecurityDoor : SpriteAnimator
    {
        private float openFactor;
        /// <summary>
        /// Set by the first IsOpenedFirstTime call that sees the open animation, so that method
        /// answers true only once.
        /// </summary>
        bool hasBeenOpenedOnce = false;
        ShakerMovement shakeMove;
        Color tint;

        /// <summary>
        /// Passes a single empty argument, so neither the "true" check nor the flag check applies.
        /// </summary>
        public SecurityDoor(Level level, TextureSprite self) : this(level, self, new[] { "" }) { }

        public SecurityDoor(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            tint = Color.White;

            movementType = "SecurityDoor";
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
            self.SetNewTexture("Levels\\DungeonPirate\\SecurityDoor\\", 60, 247, new[] { "spr_SecurityDoorOpen_60x247_strip9", "sprSecurityDoorClose_60x247_strip9" });
            self.LoadTexture();
            self.UpdateOffscreen = true;

            self.CreateAnimations(level, 2);
            self.DefineAnimation(9, 0, 0, .08f);
            self.DefineAnimation(9, 0, 0, .08f);
            // Closing first puts the collision area in place, so an instant open below has one to
            // remove.
            CloseInsta();

            if (args.Length > 0 && args[0] == "true")
            {
                this.OpenInsta();
            }

            if (args.Length > 2)
            {
                string flagName = args[1];
                int flagValue = Parse.AsInt(args[2]);
                if (level.Flags[flagName] == flagValue)
                {
                    this.OpenInsta();
                }
            }
        }

        public bool IsOpenedFirstTime()
        {
            if (self.Animator.CurrentAnimation == 0 && !hasBeenOpenedOnce)
            {
                hasBeenOpenedOnce = true;
                return true;
            }

            return false;
        }

        public void AddOpenFactor(float openFactor)
        {
            // The total is not clamped, and any call that leaves it at 1 or more opens the door
            // again: 0.4 + 0.4 = 0.8 stays shut, and a further 0.4 makes 1.2 and opens it.
            this.openFactor += openFactor;
            if (this.openFactor >= 1)
            {
                this.Open();
            }
        }

        public void SubtractOpenFactor(float openFactor)
        {
            this.openFactor -= openFactor;
            // Any call that leaves the total under 1 closes the door: from 1.2, subtracting 0.3
            // gives 0.9 and closes it.
            if (this.openFactor < 1)
            {
                this.Close();
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            if (self.Animator.CurrentAnimation == 0)
            {
                // Shakes on frame 7 of opening and frame 6 of closing, only in view and only once
                // the tint is fully restored, so there is no shake while the FailOpen tint is
                // fading.
                if (tint.G >= 255 && self.Animator.ChangedFrameTo(7) && level.cam.IsInCurrentView(self.X, self.Y))
                {
                    level.cam.SetWildShake(6, .25f, 3);
                }
            }
            else
            {
                if (tint.G >= 255 && self.Animator.ChangedFrameTo(6) && level.cam.IsInCurrentView(self.X, self.Y))
                {
                    level.cam.SetWildShake(6, .25f, 3);
                }
            }

            if (tint.G < 255)
            {
                // Fading from FailOpen's 150 back to 255 takes 105 updates; red stays at 255 and
                // blue follows green.
                tint.G++;
                tint.B = tint.G;
                self.Tint = tint;
            }
        }

        public void Open()
        {
			if (level.cam.IsInCurrentView(self.X, self.Y))
			{
				AudioManager.PlaySound("SecurityDoorOpen", "secGate");	
			}

            level.col.RemoveCollisionArea(self.definedRectangles[0]);
            self.Animator.setAnimation(0);
            self.Animator.active = true;
        }

        public void FailOpen()
        {
			AudioManager.PlaySound("error", "sndError");
			self.Animator.setAnimation(1, true, 7);
			shakeMove.SetShakeAmount(3, 0, true);
			tint = new Color(255, 150, 150);
        }

        public void Close()
        {
            if (level.cam.IsInCurrentView(self.X, self.Y))
            {
                AudioManager.PlaySound("SecurityDoorClose", "secGate");
            }

			Rad r = Parse.AsRad(self.angle);
			// A door at an angle near 0 or pi pushes characters left; any other angle pushes them
			// up.
			Shift s = (r.CloseTo(new Rad(0), 0.1f) || r.CloseTo(Rad.Pi, 0.1f) ? Shift.Left : Shift.Up);
			level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], s, true);
            self.Animator.setAnimation(1);
            self.Animator.active = true;
        }

        /// <summary>
        /// The instant versions play no sound and push no characters.
        /// </summary>
        void OpenInsta()
        {
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
			self.Animator.setAnimation(0, true, 8);    
        }

        void CloseInsta()
        {
			level.col.AddCollisionArea(self.definedRectangles[0]);
			self.Animator.setAnimation(1, true, 8);
        }
    }
}
