/*
 * Launches a named sprite upward by setting its Gravity force to minus force, optionally moves it
 * sideways each update, and picks when to finish from how it was built. With no horizontal speed
 * it finishes and is destroyed in createEvent. With speed, waitCooldown chooses the mode: 0
 * finishes on landing, and 20 finishes after 20 updates. -1 finishes at once while the sprite
 * keeps moving until it lands. UntilLanded also uses -1 but finishes only on landing.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    public class JumpEvent : GameEvent {
        private string spriteName;
        private int force;
        private float currentX;
        private float horizontalSpeed;
        private Sprite target;
        private Gravity targetGravity;
        /// <summary>
        /// 0 from the first two constructors; 20 or -1 from the third.
        /// </summary>
        private int waitCooldown;

        /// <summary>
        /// Set by every constructor that takes a speed, so update can still finish such an event
        /// when the speed is 0.
        /// </summary>
        private bool withSpeed;

        private bool endsWithGroundCollision;

        public override event EventFinishedHandler onFinish;

        public JumpEvent(EventQueue thisQueue, string spriteName, int force) : base(thisQueue) {
            this.spriteName = spriteName;
            this.force = force;
        }

        public JumpEvent(EventQueue thisQueue, string spriteName, int force, float horizontalSpeed) : base(thisQueue) {
            this.spriteName = spriteName;
            this.force = force;
            this.horizontalSpeed = horizontalSpeed;
            this.withSpeed = true;
        }

        public JumpEvent(EventQueue thisQueue, string spriteName, int force, float horizontalSpeed, bool wait) : base(thisQueue) {
            this.spriteName = spriteName;
            this.force = force;
            this.horizontalSpeed = horizontalSpeed;
            this.withSpeed = true;
            this.waitCooldown = wait ? 20 : -1;
        }

        /// <summary>
        /// Builds the -1 form, but holds onFinish until landing instead of raising it in
        /// createEvent.
        /// </summary>
        public static JumpEvent UntilLanded(EventQueue thisQueue, string spriteName, int force, float horizontalSpeed) {
            JumpEvent jump = new JumpEvent(thisQueue, spriteName, force, horizontalSpeed, false);
            jump.endsWithGroundCollision = true;
            return jump;
        }

        public override void createEvent() {
            base.createEvent();

            AudioManager.PlaySound("JumpEventJump", "sndOtusJump");
            target = thisQueue.GetSprite(spriteName);
            currentX = target.X;
            Gravity targetGravity = target.GetAnimator<Gravity>();

            if (targetGravity != null) {
                targetGravity.active = true;
                // A negative force sends the sprite up; a target without Gravity gets no jump.
                targetGravity.force = -force;
                this.targetGravity = targetGravity;
            }

            bool withoutSpeed = horizontalSpeed == 0;
            // Speed 0 finishes and destroys here. The -1 form finishes here but stays alive to
            // move the sprite, and UntilLanded raises nothing yet.
            if (withoutSpeed || waitCooldown == -1) {
                if (!endsWithGroundCollision) {
                    onFinish(this, new EventFinishedArgs());
                    if (withoutSpeed)
                        destroy();
                }
            }
        }

        public override void update(GameTime gameTime) {
            base.update(gameTime);

            if (horizontalSpeed != 0) {
                // Speed is divided by 10 and kept in a float, and X is truncated on each update.
                // Speed 15 from X 100 gives 101.5 then 103, so the sprite is placed at 101, then
                // 103.
                currentX += horizontalSpeed / 10;
                target.X = (int)currentX;

                // Timer of the wait form: it ends the event after 20 updates even if the sprite is
                // still in the air.
                if (waitCooldown > 0) {
                    waitCooldown -= 1;
                    if (waitCooldown <= 0) {
                        onFinish(this, new EventFinishedArgs());
                        destroy();
                        return;
                    }
                } else {
                    // Landing means that, after CheckBottom refreshes the collision flags, the
                    // force is not negative and the flag at index 3 is set.
                    level.col.CheckBottom(target, targetGravity, null);
                    if (targetGravity.force >= 0 && targetGravity.collision[3]) {
                        // The -1 form already raised onFinish in createEvent, so only the 0 form
                        // and UntilLanded raise it here; every form is destroyed.
                        if (waitCooldown != -1 || endsWithGroundCollision) {
                            onFinish(this, new EventFinishedArgs());
                        }
                        destroy();
                        return;
                    }
                }
            } else if (withSpeed) {
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }
    }
}
