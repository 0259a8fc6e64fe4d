/*
 * Pressure plate that acts at once: Alphonse or a TNT barrel resting on it calls PressAction
 * immediately, and leaving it calls ReleaseAction, with subclasses supplying both hooks. Each
 * Update checks Alphonse first and then barrels. Only if neither holds the plate are gunners and
 * the hero tested, which merely make it wobble, and a held plate released. Animation 3 is the held
 * state, and PressButton's guard on it keeps PressAction from repeating while a weight stays.
 * AdjustObstacleCollision runs last to keep Y in step with the frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
    // To use this class, it is _very_ important you also create a child class and inside it, override the methods PressAction() and ReleaseAction()
    public class HeavyButtonInstaBase : SpriteAnimator
    {
        /// <summary>
        /// Resting Y; the press and wobble offsets are measured from it.
        /// </summary>
        int orgY = 0;
        TintController tintController;
        GunnerAlphonseMovement alphonseMove;
        List<PickUpItem> heavyPickupList;

        public HeavyButtonInstaBase(Level level, TextureSprite self)
            : base(level, self)
        {
            Initialize();
        }

        /// <summary>
        /// Alphonse's movement is resolved once here. When no NPC named Alphonse exists, it stays
        /// null and CheckForAlphonse returns false.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            heavyPickupList = new List<PickUpItem>();

            foreach (Sprite sprite in level.pickUpObjectList.Values) {
                var maybePickItem = sprite.TryGetAnimator<Owlboy.GameMovements.ItemMovements.PickUpItem>();
                if (maybePickItem.HasValue) {
                    var pickUpItem = maybePickItem.Value;
                    if (pickUpItem.IsHeavy) {
                        heavyPickupList.Add(pickUpItem);
                    }
                }
            }


            if (level.npcList.ContainsKey("Alphonse")) {
                var maybeAlphonseMove = level.npcList["Alphonse"].TryGetAnimator<GunnerAlphonseMovement>();
                if (maybeAlphonseMove.HasValue) {
                    alphonseMove = maybeAlphonseMove.Value;
                }
            }

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Animation slots: 0 idle, 1 wobble, 3 held, 4 press, 5 release. The 44x16 obstacle box
        /// makes the plate solid.
        /// </summary>
        private void Initialize()
        {
            orgY = self.Y;
            self.SetCollisionDefinition(-25, -32, 46, 25);
            self.AddTextures(level, "Misc\\HeavyButton\\", "alphonsePress_strip17", "alphonseUnpress_strip9"); ;
            this.movementType = "HeavyButton";
            self.UpdateOffscreen = true;
            self.CreateAnimations(level, 6, true, null);
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.DefineAnimation(3, 0, 0, 0.1f);
            self.DefineAnimation(3, 0, 0, 0.03f, 3);
            self.DefineAnimation(4, -1, 0, 0.12f);
            self.DefineAnimation(17, 0, 0, 0.1f, 3);
            self.DefineAnimation(9, 0, 0, 0.14f, 0);

            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = new Rectangle(-22, -24, 44, 16);
            self.ObstacleEnabled = true;

            tintController = new TintController(level, self, Color.White, 1f);
            self.AddAnimator(tintController);
        }

        /// <summary>
        /// Sinks the plate for each frame of animations 1 and 4 (Y = orgY + n, offsetY = -n).
        /// Animation 3 is not listed, so the 14-pixel sink that PressButton sets is kept while the
        /// plate is held.
        /// </summary>
        private void AdjustObstacleCollision()
        {
            if (self.Animator.CurrentAnimation == 0) {
                self.Y = orgY;
                self.offsetY = 0;
            }

            switch (self.Animator.CurrentAnimation) {
                case 1:
                    switch (self.Animator.CurrentFrame) {
                        case 0:
                            self.Y = orgY + 1;
                            self.offsetY = -1;
                            break;
                        case 1:
                            self.Y = orgY + 3;
                            self.offsetY = -3;
                            break;
                        case 2:
                            self.Y = orgY + 2;
                            self.offsetY = -2;
                            break;
                    }
                    break;
                case 4:
                    switch (self.Animator.CurrentFrame) {
                        case 0:
                            self.Y = orgY + 3;
                            self.offsetY = -3;
                            break;
                        case 1:
                            self.Y = orgY + 2;
                            self.offsetY = -2;
                            break;
                        case 8:
                            self.Y = orgY + 3;
                            self.offsetY = -3;
                            break;
                        case 9:
                            self.Y = orgY + 4;
                            self.offsetY = -4;
                            break;
                        case 10:
                            self.Y = orgY + 5;
                            self.offsetY = -5;
                            break;
                        case 11:
                            self.Y = orgY + 6;
                            self.offsetY = -6;
                            break;
                        case 12:
                            self.Y = orgY + 8;
                            self.offsetY = -8;
                            break;
                        case 13:
                            self.Y = orgY + 11;
                            self.offsetY = -11;
                            break;
                        case 14:
                            self.Y = orgY + 15;
                            self.offsetY = -15;
                            break;
                        case 15:
                            self.Y = orgY + 14;
                            self.offsetY = -14;
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            // Barrels are checked only when Alphonse did not press the plate, so at most one
            // weight calls PressButton per Update.
            bool npcCheckStatus;
            npcCheckStatus = CheckForAlphonse();
            if (!npcCheckStatus) {
                npcCheckStatus = CheckForHeavyWeight();
            }

            // Deactivate the button if there's no NPC or pickup on top of it
            if (!npcCheckStatus) {
                bool foundNPC = false;
                var gunners = level.gunnerList;
                foreach (Sprite gunner in gunners) {
                    if (CheckForNPC(gunner)) {
                        foundNPC = true;
                        break;
                    }
                }

                if (!foundNPC) {
                    if (CheckForNPC(level.hero)) {
                        foundNPC = true;
                    }
                }

                if (!foundNPC && self.Animator.CurrentAnimation == 1) {
                    self.Animator.setAnimation(0);
                }

                // Release happens on the first Update with no Alphonse or barrel on the plate,
                // even if a gunner or the hero stands on it, since those only wobble it.
                if (self.Animator.CurrentAnimation == 3) {
                    // Release button
                    self.Animator.setAnimation(0);
                    ReleaseAction();
                }
            }

            AdjustObstacleCollision();
        }

        /// <summary>
        /// Goes straight to the held state 14 pixels down and runs PressAction. The guard on
        /// animation 3 means a weight that stays on the plate triggers PressAction only once.
        /// </summary>
        public void PressButton()
        {
            if (self.Animator.CurrentAnimation == 3) {
                // Do nothing if already pressed
                return;
            }

            self.Y = orgY + 14;
            self.offsetY = -14;
            self.Animator.setAnimation(3);
            AudioManager.PlaySound("HeavyButtonPressButton", "crush2");
            PressAction();
        }

        /// <summary>
        /// Hooks for subclasses; they are empty here, so the base plate does nothing when pressed
        /// or released.
        /// </summary>
        protected virtual void PressAction()
        {
        }

        protected virtual void ReleaseAction()
        {
        }

        /// <summary>
        /// Fetches every BarrelTNTPickup from the level on each Update. The first barrel that
        /// overlaps, has gravity collision flag 3 set and is not carried presses the plate, and is
        /// snapped 4 pixels beside self.X (to the right when flipped). Unlike HeavyButton, there is
        /// no push delay.
        /// </summary>
        private bool CheckForHeavyWeight()
        {
            List<BarrelTNTPickup> tntList;
            tntList = level.GetInteractiveAnimators<BarrelTNTPickup>();

            foreach (BarrelTNTPickup tnt in tntList) {
                if (tnt.self.collisionRect.Intersects(self.collisionRect) && tnt.grav.collision[3]) {
                    bool isCarried = level.heroMove.CarryingSprite == tnt.self;

                    if (!isCarried) {
                        PressButton();

                        if (tnt.self.IsFlipped)
                            tnt.self.X = self.X + 4;
                        else
                            tnt.self.X = self.X - 4;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works only from idle: 10 particles from x offset +25 to -20 in steps of 5 drift up and
        /// outward, then the plate flashes red and wobbles once.
        /// </summary>
        private void IndentButton()
        {
            if (self.Animator.CurrentAnimation == 0) {                
                AudioManager.PlaySound("HeavyButtonInstaBaseIndentButton", "sndError");
                for (int i = 0; i < 10; i++) {
                    var sprite = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X + 25 - i * 5, self.Y - (8 + Utility.Randomize(8)), self.Layer, true);
                    sprite.AddAnimator(new LightweightAnimator(level, sprite, 13, 0.18f, false, true));
                    sprite.SetScale(1 + Utility.Randomize(1));
                    var move = new ParticleMovement(level, sprite) { vspeed = 0, frictionX = 0.05f, hspeed = 1 + Utility.Randomize(1), gravity = -(0.005f + Utility.Randomize(0.005f)) };
                    if (move.self.X < self.X)
                        move.hspeed = -move.hspeed;
                    sprite.AddAnimator(move);
                    sprite.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.01f + Utility.Randomize(0.01f), sprite));
                }

                tintController.SetTint(Color.Red, 10);
                self.Animator.setAnimation(1, false, 0);
            }
        }

        /// <summary>
        /// Alphonse presses the plate if he overlaps it, has gravity collision flag 3 set and is
        /// not carried. He is not repositioned, and there is no push delay.
        /// </summary>
        private bool CheckForAlphonse()
        {
            if (alphonseMove == null) {
                return false;
            }

            if (alphonseMove.self.collisionRect.Intersects(self.collisionRect)) {
                Gravity grav = alphonseMove.Gravity;
                if (grav.collision[3]) {
                    bool isCarried = level.heroMove.CarryingSprite == alphonseMove.self;
                    if (!isCarried) {
                        PressButton();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A gunner or the hero on the plate only wobbles it and resets Y to orgY; an empty Option
        /// returns false.
        /// </summary>
        private bool CheckForNPC(Option<Sprite> maybeNPC)
        {
            if (maybeNPC.HasValue) {
                var sprite = maybeNPC.Value;
                if (sprite.collisionRect.Intersects(self.collisionRect)) {
                    var gravity = sprite.GetAnimator<Gravity>();
                    if (gravity.collision[3]) {
                        IndentButton();

                        self.Y = orgY;
                        self.offsetY = 0;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the release animation. Update does not check for animation 5, and
        /// AdjustObstacleCollision leaves Y unchanged during it.
        /// </summary>
        public void ReleaseButton()
        {
            AudioManager.PlaySound("HeavyButtonInstaBaseReleaseButton", "kickoff");
            self.Animator.setAnimation(5);
        }
    }
}
