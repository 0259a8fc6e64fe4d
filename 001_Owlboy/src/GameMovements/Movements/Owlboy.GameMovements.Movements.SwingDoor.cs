/*
 * A door sprite that swings to a target angle while a web ties it to a handle, and swings back
 * otherwise. TangleInWeb stores the anchor, flashes the sprite white for a few frames and switches
 * to the webbed animation. Update keeps the anchor at the door's tip; once the far anchor stops,
 * it either latches onto an accepted WebHandle or cuts the web. While tied, the door rotates
 * toward targetAngle and its solid area swaps from rectangle 0 to rectangle 1, swapping back when
 * the anchor is deleted. Rotation speeds up as it goes and ends with a camera shake and a thud.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SwingDoor : SpriteAnimator, IWebAttachable
    {
        private int flashCooldown = 60 * 5;
        private TwigWebAnchor _webAnchor;
        private float targetAngle;
        private float origAngle;
        private bool tiedToHandle;
        private float rotateSpeed;
        private string uniqueHandle;
		/// <summary>
		/// Frames of white flash left after a tangle. Update enables the shader effect while this
		/// is above zero.
		/// </summary>
		private int flashDelay;

        /// <summary>
        /// RotateTowardsTargetAngle snaps the angle onto its target on arrival, so exact equality
        /// is reached.
        /// </summary>
        public bool IsOpen { get { return self.angle == targetAngle; } }

        public SwingDoor(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.SetNewTexture(
                "Levels\\DungeonPirate\\SwingDoor\\",
                        44, 177,
                        new string[]{"spr_SwingDoor_44x177", "sprFlash_strip6", "sprWebbed"});
            self.LoadTexture();
            // Animation 2 is set on tangle and checked by Tangleable. Animation 0 is restored
            // whenever the web is dropped.
            self.CreateAnimations(level, 3);
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.DefineAnimation(6, 0, 0, 0.12f, 0);
            self.DefineAnimation(1, -1, 0, 0.12f);

            level.interactiveObjectList.Add(this);
            // args[0] is the open angle, converted with Geometry.Rad. The placement angle is
            // stored as the angle to return to when there is no web.
            this.targetAngle = Geometry.Rad(Parse.AsFloat(args[0]));
            origAngle = self.angle;
            // Rectangle 0 starts solid, and tying swaps it for rectangle 1, with rectangles 2 and
            // 3 used as push-out targets. Every door therefore needs at least four defined
            // rectangles.
            level.col.AddCollisionArea(self.definedRectangles[0]);

            // An optional second argument restricts the accepted handle to a WebHandle whose
            // spriteID equals it. Without it, any WebHandle is accepted.
            if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
            {
                uniqueHandle = args[1];
            }

            self.SpriteRenderer.shader = new Shaders.FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                flashCooldown--;
                if (flashCooldown <= 0)
                {
                    flashCooldown = 60 * 5;
                    int anim = self.Animator.CurrentAnimation;
                }
				
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.SpriteRenderer.SetUseEffect(flashDelay > 0);
                }

                if (_webAnchor != null)
                {
                    // The anchor sits 148 pixels from the door origin, at 96° when flipped or 87°
                    // otherwise plus the door angle, floored to whole pixels. For example,
                    // unflipped at angle 0 it lands near self.X + 7, self.Y + 147.
                    if (self.IsFlipped == true)
                    {
                        float t = 96.0f.ToRadians();
                        float angle = t + self.angle;
                        int r = 148;
                        _webAnchor.pos.X = (self.X + (r * (angle).Cos()).Floor());
                        _webAnchor.pos.Y = (self.Y + (r * (angle).Sin()).Floor());
                    }
                    else
                    {
                        float t = 87.0f.ToRadians();
                        float angle = t + self.angle;
                        int r = 148;
                        _webAnchor.pos.X = (self.X + (r * (angle).Cos()).Floor());
                        _webAnchor.pos.Y = (self.Y + (r * (angle).Sin()).Floor());
                    }

                    if (tiedToHandle == false)
                    {
                        if (_webAnchor.SisterAnchor != null)
                        {
                            // The decision waits until the web's far end has stopped moving.
                            if (_webAnchor.SisterAnchor.speed == 0)
                            {
                                WebHandle w = _webAnchor.SisterAnchor.attachedObject as WebHandle;
                                if (w != null)
                                {
                                    if (string.IsNullOrEmpty(uniqueHandle) || (!string.IsNullOrEmpty(uniqueHandle) && w.self.spriteID == uniqueHandle))
                                    {
                                        // The hero is pushed clear before rectangle 1 becomes
                                        // solid, so they are not left inside it. The swing starts
                                        // from speed zero.
                                        tiedToHandle = true;
                                        MoveHeroOutOfCollision(self.definedRectangles[1], self.definedRectangles[3]);
                                        level.col.AddCollisionArea(self.definedRectangles[1]);
                                        level.col.RemoveCollisionArea(self.definedRectangles[0]);
                                        rotateSpeed = 0;
                                    }
                                    else
                                    {
                                        // A web ending on the wrong handle, or on anything that is
                                        // not a WebHandle, is cut, and the door returns to
                                        // animation 0 so it can be tangled again.
                                        _webAnchor.DestroyWebs();
                                        _webAnchor = null;
                                        self.Animator.setAnimation(0);
                                    }
                                }
                                else
                                {
                                    _webAnchor.DestroyWebs();
                                    _webAnchor = null;
                                    self.Animator.setAnimation(0);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Deleting the anchor's sprite unties the door. The hero is moved toward
                        // rectangle 2 before rectangle 0 is restored as the solid area.
                        if (_webAnchor.self.ShouldDelete())
                        {
                            _webAnchor = null;
                            tiedToHandle = false;
                            rotateSpeed = 0;
                            MoveHeroOutOfCollision(self.definedRectangles[0], self.definedRectangles[2]);
                            level.col.AddCollisionArea(self.definedRectangles[0]);
                            level.col.RemoveCollisionArea(self.definedRectangles[1]);
                            self.Animator.setAnimation(0);
                        }

                        // This runs after the untie check, so the frame that unties still takes
                        // one step toward targetAngle.
                        RotateTowardsTargetAngle(targetAngle);
                    }
                }
                else
                {
                    RotateTowardsTargetAngle(origAngle);
                }
            }
            base.Update(parent);
        }

        private void MoveHeroOutOfCollision(Rectangle collisionRect, Rectangle towardsRect)
        {
            Rectangle nonCollidableZone = collisionRect;
            // The hero is stepped 3 pixels at a time toward the centre of towardsRect until their
            // collision rectangle leaves collisionRect grown by 32 on every side.
            nonCollidableZone.Inflate(32, 32);

            Vector2 HeroPos = new Vector2(level.hero.X, level.hero.Y);
            Vector2 target = new Vector2(towardsRect.Center.X, towardsRect.Center.Y);
            float dir = Geometry.PointDirection(HeroPos, target);

            while (level.hero.collisionRect.Intersects(nonCollidableZone))
            {
                Geometry.MoveInDirection(ref HeroPos, 3, dir);
                level.hero.SetPosition(HeroPos);
            }
        }

        private void RotateTowardsTargetAngle(float angle)
        {
            // Speed is in degrees and grows 0.1 per frame up to 5. A 90° swing from rest therefore
            // takes about 42 frames. With no web, the speed keeps climbing even after the door has
            // arrived.
            rotateSpeed += 0.1f;

            rotateSpeed = Utility.Clamp(rotateSpeed, 0f, 5f);

            // Either direction snaps to the target on overshoot, shaking the camera and playing
            // the thud once. Once the angle is equal, neither branch runs, so the thud does not
            // repeat.
            if (self.angle > angle)
            {
                self.angle -= rotateSpeed.ToRadians();
                if (self.angle <= angle)
                {
                    self.angle = angle;
                    level.cam.SetShakeAmount(2f, 0.5f);
                    AudioManager.PlaySound("SwingDoorRotateTowardsTargetAngle", "sndBoulderLandWeak");
                }
            }
            if (self.angle < angle)
            {
                self.angle += rotateSpeed.ToRadians();
                if (self.angle >= angle)
                {
                    self.angle = angle;
                    level.cam.SetShakeAmount(2, 0.5f);
                    AudioManager.PlaySound("SwingDoorRotateTowardsTargetAngle", "sndBoulderLandWeak");
                }
            }
        }

        /// <summary>
        /// Called with the anchor that hit the door. It sets five frames of white flash and the
        /// webbed animation, which makes Tangleable false. The anchor is placed at the door origin
        /// until the next Update moves it to the tip.
        /// </summary>
        public void TangleInWeb(TwigWebAnchor _webAnchor)
        {
            AudioManager.PlaySound("SwingDoorTangleInWeb", "sndGrab2");
            flashDelay = 5;

			self.Animator.setAnimation(2);
            this._webAnchor = _webAnchor;
            _webAnchor.attachedObject = this;
            _webAnchor.pos.X = self.X;
            _webAnchor.pos.Y = self.Y;
        }

        public bool Tangleable { get { return self.Animator.CurrentAnimation != 2; }}
    }
}
