/*
 * Makes a penguin that the hero can pick up and throw: a PickUpItem movement carries it, and
 * Update switches between carried, thrown and landed behaviour. The first contact with the hero
 * while carried starts the rescue event. After the rescue, a landing seen on screen stops it from
 * being picked up again.
 */
using System.Text;

using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.Localization;

namespace Owlboy.GameMovements.NPCMovements {
    public class PenguinCarry : PenguinMovement {

        /// <summary>
        /// landed makes the landing effects run once per touchdown; it is cleared while carried, so
        /// the next landing triggers them again.
        /// </summary>
        bool isCarrying, landed;
        int joyLandDelay;
        PickUpItem carryMove;
        bool isRescued;
        string rescueEvent;

        public PenguinCarry(Level level, TextureSprite self) : base(level, self) {
            carryMove = new PickUpItem(level, self, grav, 0, 8, 6, true, 9);
            carryMove.AdjustAngleOnGrab = true;
            carryMove.AddTo(self);
            grav.MaxPull = grav.PullDelay = 0.5f;
            level.AddToPickupList(self);
            rescueEvent = "Penguins\\meetPenguinGubby3";
            AddEvent(rescueEvent);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// angle is in degrees and converted with Geometry.Rad before the launch; the pull becomes
        /// 0.4, against the constructor's 0.5.
        /// </summary>
        public void Jump(float angle, float strength) {
            carryMove.Launch(Geometry.Rad(angle), strength);
            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
            AudioManager.PlaySound("PenguinJump","sndHit");
            grav.MaxPull = grav.PullDelay = 0.4f;
        }

        /// <summary>
        /// base.Update is not called, so PenguinMovement's hspeed stepping takes no part; position
        /// comes from the gravity and pickup movements.
        /// </summary>
        public override void Update(Sprite parent) {

            if (carryMove.isPickedUp) {
                self.Animator.setAnimation("roll", true);
                self.Animator.active = false;
                landed = false;
                // isRescued keeps later frames of contact from starting the event again.
                if (!isRescued && level.hero.CollidesWith(self.definedRectangles[0])) {
                    isRescued = true;
                  StartEvent(rescueEvent);
                }
                return;
            }

            if (carryMove.PlayerThrown) {
                self.angle = 0;
                grav.active = true;
                self.Animator.setAnimation("roll", false);
                self.Animator.active = true;
                // The sprite is flipped while the throw velocity points right.
                self.IsFlipped = carryMove.GetVelocity().X > 0;
                return;
            }

            if (grav.BottomCollision && !landed) {
                landed = true;
                self.Animator.setAnimation("joy", true, 2);
                joyLandDelay = 60;
                if (self.IsInsideView(level)) {
                    shakeMove.SetShake(0, 3);
                    AudioManager.PlaySound("PenguinLand","sndHit");
                    level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                    // Randomize picks one of three replacements; Hepp! stays only if it returns a
                    // value outside 0 to 2.
                    string ah = "Hepp!";
                    switch (Utility.Randomize(3)) {
                        case 0:
                            ah = "Heppa!";
                            break;
                        case 1:
                            ah = "Umf!";
                            break;
                        case 2:
                            ah = "Hoppla!";
                            break;
                    }
                    string s = Localizer.Lang.GetString(ah);
                    Speech speech = new Speech(level, self, s, 60);
                    speech.SetOffset(0, -self.DestinationRect.Height - 20);
                    speech.Show();
                    speech.ShowContinueArrow = false;
                    // The pickup lock sits inside the in-view check, so it is applied only by a
                    // landing that happens on screen.
                    if (isRescued) {
                      carryMove.CanBePickedUp = false;
                    }
                }
            }

            // Sixty frames after landing, joy gives way to joyStop, which returns to idle once it
            // finishes.
            if (joyLandDelay > 0) {
                --joyLandDelay;
                if (joyLandDelay <= 0) {
                    self.Animator.setAnimation("joyStop");
                }
            }

            if (self.Animator.AnimationPlaying == "joyStop" && self.Animator.IsFinished) {
                self.Animator.setAnimation("idle");
            }
        }

    }
}
