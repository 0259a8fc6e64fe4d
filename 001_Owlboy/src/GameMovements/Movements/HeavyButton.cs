/*
 * Pressure plate that sinks when Alphonse or a heavy pickup item comes to rest on it, starts a
 * level event partway through its press animation, and can then count down a timer that starts a
 * release event. LoadAdditionalContent caches the heavy items and Alphonse's movement once. Each
 * Update tests them only while the plate is up (animation 0 or 1), not pressed and inside the
 * camera's current room; the hero and other gunners only make it wobble. AdjustObstacleCollision
 * runs at the end of every active Update so Y follows the current frame. SetPressed, StartTimer,
 * SetTime and ReleaseButton are public entry points that the class never calls itself.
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
    public class HeavyButton : SpriteAnimator
    {
        /// <summary>
        /// Countdown length in units of 60 ticks: StartTimer multiplies it by 60, so the default
        /// 150 gives 9000 Update ticks.
        /// </summary>
        private int maxTimer = 150;
        readonly string eventName;
        readonly string releaseEvent;
        /// <summary>
        /// Optional. When non-null, this replaces eventName on every press after the first, and
        /// eventNameRelease2nd replaces releaseEvent in the same way.
        /// </summary>
        readonly string eventName2nd;
        readonly string eventNameRelease2nd;
        readonly string eventOnEscape;

        /// <summary>
        /// Set by PressButton and cleared at frame 7 of the release animation. While true, weights
        /// are ignored and the countdown branch of Update runs instead.
        /// </summary>
        bool pressed;

        int timer;
        /// <summary>
        /// Set to 20 when a gunner is teleported off during release and reduced by one per Update.
        /// While it is non-zero, Alphonse and heavy items cannot press the plate.
        /// </summary>
        int pushDelayTimer;
        /// <summary>
        /// Counts PressButton calls; values above 1 select the second event names.
        /// </summary>
        int timesPressed;

        /// <summary>
        /// Resting Y captured in Initialize; every sink offset is measured from it.
        /// </summary>
        int orgY = 0;
        TintController tintController;
        GunnerAlphonseMovement alphonseMove;
        List<PickUpItem> heavyPickupList;

        /// <summary>
        /// args[0] must parse as an integer, because int.Parse throws otherwise. args[1] and
        /// args[2] are required, so fewer than three entries throws; args[3] to args[5] are
        /// optional extra events.
        /// </summary>
        public HeavyButton(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            Initialize();
            maxTimer = int.Parse(args[0]);
            this.eventName = args[1];
            this.releaseEvent = args[2];

            LevelCreator.AddEvent(level, eventName);
            LevelCreator.AddEvent(level, releaseEvent);
            if (args.Length > 3) {
                this.eventName2nd = args[3];
                this.AddEvent(eventName2nd);
            }
            if (args.Length > 4) {
                this.eventNameRelease2nd = args[4];
                this.AddEvent(eventNameRelease2nd);
            }
            if (args.Length > 5) {
                this.eventOnEscape = args[5];
                this.AddEvent(eventOnEscape);
            }
        }

    

        /// <summary>
        /// Variant that takes no countdown length, so maxTimer keeps its default of 150. An empty
        /// releaseEvent is not registered.
        /// </summary>
        public HeavyButton(Level level, TextureSprite self, string eventName, string releaseEvent = "")
            : base(level, self)
        {
            Initialize();

            this.eventName = eventName;
            this.releaseEvent = releaseEvent;
            this._spriteHandler.AddCustomEvent(eventName);
            if (!string.IsNullOrEmpty(releaseEvent)) {
                this._spriteHandler.AddCustomEvent(releaseEvent);
            }
        }

        /// <summary>
        /// Takes a snapshot of the level's heavy pickup items; items added to pickUpObjectList
        /// later are not checked by CheckForHeavyWeight. When no NPC named Alphonse exists,
        /// alphonseMove stays null and CheckForAlphonse returns false.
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
        /// Animation slots as this class uses them: 0 idle, 1 the three-frame wobble from
        /// IndentButton, 3 the held-down state set by SetPressed, 4 the 17-frame press and 5 the
        /// 9-frame release. Slot 2 is defined but never selected here.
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
            self.DefineAnimation(3, 0, 0, 0.03f,3);
            self.DefineAnimation(4, -1, 0, 0.12f);
            self.DefineAnimation(17, 0, 0, 0.1f, 3);
            self.DefineAnimation(9, 0, 0, 0.14f, 0);

            // The 44x16 obstacle box makes the plate solid; SetPressed turns it off.
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = new Rectangle(-22, -24, 44, 16);
            self.ObstacleEnabled = true;

            tintController = new TintController(level, self, Color.White, 1f);
            self.AddAnimator(tintController);
        }

        /// <summary>
        /// Jumps straight to the held-down animation, makes the plate non-solid and deactivates it.
        /// From then on Update returns right after base.Update, so no event, timer or Y adjustment
        /// runs again.
        /// </summary>
        public void SetPressed()
        {
            self.Animator.setAnimation(3);
            self.ObstacleEnabled = false;
            this.active = false;
        }

        /// <summary>
        /// For each frame of animations 1 and 4, this lowers Y by n pixels below orgY and sets
        /// offsetY to -n. Unlisted frames (2 to 7 and 16 of the press) keep the last value, and
        /// animations 3 and 5 leave Y as it is until animation 0 resets it. Example: press frame 14
        /// sinks the plate 15 pixels and frame 15 lifts it back to 14.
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

            // The press event starts on the deepest frame of the press (a 15-pixel sink), not when
            // PressButton is called.
            if (self.Animator.CurrentAnimation == 4 && self.Animator.ChangedFrameTo(14)) {
                AudioManager.PlaySound("HeavyButtonStartEvent", "sndHeavybutton2");
                // On the first press timesPressed is 1, so eventName is used even when a second
                // event exists.
                if(!Utility.IsNull(eventName2nd) && timesPressed > 1) {
                    StartEvent(this.eventName2nd);
                }
                else {
                    StartEvent(this.eventName);
                }
            }

            if (self.Animator.CurrentAnimation == 5) {
                if (self.Animator.ChangedFrameTo(3, 5))
                {
                    AudioManager.PlaySound("HeavyButtonPopUp", "sndEquip");
                }

                // At release frame 7 the plate counts as up again. Any gunner overlapping it is
                // teleported out, and pushDelayTimer blocks re-pressing for 20 Updates.
                if (self.Animator.ChangedFrameTo(7)) {
                    pressed = false;
                    AudioManager.PlaySound("HeavyButtonReleased", "kickoff");
					AudioManager.PlaySound("HeavyButtonReleased2", "crush2");
                    foreach (Sprite sprite in level.gunnerList) {
                        if (sprite.collisionRect.Intersects(self.collisionRect)) {
                            PickUpNPC character = sprite.GetAnimator<PickUpNPC>();
                            character.TeleportOutGunner(sprite);
                            pushDelayTimer = 20;
                        }
                    }

                    // An Alphonse who is not yet unlocked and is standing on the plate is bounced
                    // away from self.X: to the right if he is right of it, otherwise to the left.
                    if (!level.IsGunnerUnlocked("Alphonse") && alphonseMove != null && self.CollidesWith(alphonseMove.self)) {
                        if(alphonseMove.self.X > self.X) {
                            alphonseMove.JumpWithHSpeed(-6f, 3f);
                        }
                        else {
                            alphonseMove.JumpWithHSpeed(-6f, -3f);
                        }
                    }
                }
            }

            // Weights are tested only while the plate is idle or wobbling, not pressed and in the
            // current room; in every other case the countdown branch runs.
            bool isAnimationSafe = (self.Animator.CurrentAnimation == 0 || self.Animator.CurrentAnimation == 1);
            if (!pressed && isAnimationSafe && level.cam.IsInCurrentRoom(self.X, self.Y)) {
                var gunners = level.gunnerList;
                bool foundNPC = false;
               
                // Both checks are evaluated. Gunners are tested only when neither check pressed
                // the plate, but the hero is tested whenever no gunner was found, so the hero can
                // still cause a wobble.
                bool isAlphonse = CheckForAlphonse();
                bool isHeavyweight = CheckForHeavyWeight();

                if (!isAlphonse && !isHeavyweight) {
                    foreach(Sprite gunner in gunners) {
                        if (CheckForNPC(gunner)) {
                            foundNPC = true;
                            break;
                        }
                    }
                }

                if (!foundNPC) {
                    if (CheckForNPC(level.hero)) {
                        foundNPC = true;
                    }
                }

                // Once nothing stands on the plate, the wobble returns to idle.
                if (!foundNPC && self.Animator.CurrentAnimation == 1) {
                    self.Animator.setAnimation(0);
                }
            }
            else {
                // The countdown runs only in this branch: while pressed, during an animation other
                // than 0 or 1, or while out of the current room.
                if (timer > 0) {
                    timer--;
                    // At 300 ticks or fewer, a slow tick that is still playing is swapped for the
                    // fast one. Because the slow sound is stopped, the swap happens once.
                    if (timer <= 5 * 60 && AudioManager.isSoundPlaying("sndTicktock")) {
                        AudioManager.stopSound("sndTicktock");
                        AudioManager.PlaySound("HeavyButtonTick2", "sndTicktockFast");
                    }

                    // The hero touching definedRectangles[0] ends the countdown early. Without a
                    // releaseEvent nothing starts, and the timer just runs down to zero.
                    if (timer <= 0 || level.hero.collisionRect.Intersects(self.definedRectangles[0])) {
                        if (!string.IsNullOrEmpty(releaseEvent)) {
                            timer = 0;
                            if(!Utility.IsNull(eventNameRelease2nd) && timesPressed > 1) {
                                StartEvent(this.eventNameRelease2nd);
                            }
                            else {
                                StartEvent(this.releaseEvent);
                            }
                            AudioManager.stopSound("sndTicktock");
                            AudioManager.stopSound("sndTicktockFast");
                        }
                    }
                }
            }

            if (pushDelayTimer > 0) {
                pushDelayTimer--;
            }

            // This runs after every state change so Y matches the frame chosen in this Update.
            AdjustObstacleCollision();
        }

        /// <summary>
        /// Starts the 17-frame press; the event follows at frame 14 in Update. Repeat calls are
        /// held back only by the pressed flag and the animation checks in Update.
        /// </summary>
        public void PressButton()
        {
            timesPressed++;
            self.Animator.setAnimation(4);
            pressed = true;
            AudioManager.PlaySound("HeavyButtonPressed", "crush2");
        }

        /// <summary>
        /// Presses for the first heavy item that overlaps the plate and has gravity collision flag
        /// 3 set. The push delay must have run out and the hero must not be carrying the item. The
        /// item is then snapped 4 pixels right of self.X when flipped, otherwise 4 pixels left.
        /// </summary>
        private bool CheckForHeavyWeight()
        {
            foreach (PickUpItem pickupItem in heavyPickupList) {
                if (pickupItem.self.collisionRect.Intersects(self.collisionRect) && pickupItem.grav.collision[3]) {
                    bool isCarried = level.heroMove.CarryingSprite == pickupItem.self;

                    if (pushDelayTimer == 0 && !isCarried) {
                        PressButton();

                        if (pickupItem.self.IsFlipped)
                            pickupItem.self.X = self.X + 4;
                        else
                            pickupItem.self.X = self.X - 4;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works only from idle. It sprays 10 particles at x offsets from +25 down to -20 in steps
        /// of 5, each rising (negative gravity) and drifting away from the centre, then flashes red
        /// and plays the wobble once.
        /// </summary>
        private void IndentButton()
        {
            if (self.Animator.CurrentAnimation == 0) {                
                AudioManager.PlaySound("HeavyButtonIndentButton", "sndError");
                for (int i = 0; i < 10; i++) {
                    var sprite = TextureSprite.CreateSprite(level, "Effects\\sprParticle1_2x2_strip13", 2, 2, self.X + 25 - i * 5, self.Y - (8 + Utility.Randomize(8)), self.Layer, true);
                    sprite.AddAnimator(new LightweightAnimator(level, sprite, 13, 0.18f,false,true));
                    sprite.SetScale(1 + Utility.Randomize(1));
                    var move = new ParticleMovement(level, sprite) { vspeed = 0, frictionX = 0.05f, hspeed = 1 + Utility.Randomize(1), gravity = -(0.005f + Utility.Randomize(0.005f)) };
                    if (move.self.X < self.X)
                        move.hspeed = -move.hspeed;
                    sprite.AddAnimator(move);
                    sprite.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.01f + Utility.Randomize(0.01f),sprite));
                }

                tintController.SetTint(Color.Red, 10f);
                self.Animator.setAnimation(1, false, 0);
            }
        }

        /// <summary>
        /// Same rule as CheckForHeavyWeight, applied to Alphonse.
        /// </summary>
        private bool CheckForAlphonse()
        {
            if (alphonseMove == null) {
                return false;                
            }

            if (alphonseMove.self.collisionRect.Intersects(self.collisionRect) && alphonseMove.Gravity.collision[3]) {
                bool isCarried = level.heroMove.CarryingSprite == alphonseMove.self;

                if (pushDelayTimer == 0 && !isCarried) {
                    PressButton();

                    if (alphonseMove.self.IsFlipped)
                        alphonseMove.self.X = self.X + 4;
                    else
                        alphonseMove.self.X = self.X - 4;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A gunner or the hero standing on the plate only wobbles it. Y is reset to orgY here, and
        /// AdjustObstacleCollision then applies the wobble offset; a null sprite returns false.
        /// </summary>
        private bool CheckForNPC(Sprite sprite)
        {
            if (sprite != null && sprite.collisionRect.Intersects(self.collisionRect)) {
                var gravity = sprite.GetAnimator<Gravity>();
                if (gravity.collision[3]) {                    
                    IndentButton();

                    self.Y = orgY;
                    self.offsetY = 0;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the countdown directly in ticks, without the factor of 60 and without any sound.
        /// </summary>
        public void SetTime(int time)
        {            
            timer = time;            
        }

        /// <summary>
        /// Example: maxTimer 150 gives 9000 ticks and the slow tick. maxTimer 5 gives exactly 300,
        /// which is not above 300, so the fast tick plays from the start.
        /// </summary>
        public void StartTimer()
        {            
            timer = 60 * this.maxTimer;
            if (timer > 5 * 60)
                AudioManager.PlaySound("HeavyButtonStartTimerTick", "sndTicktock");
            else
                AudioManager.PlaySound("HeavyButtonStartTimerTickFast", "sndTicktockFast");
        }

        /// <summary>
        /// Starts the release animation; the plate becomes unpressed only when Update reaches frame
        /// 7 of it.
        /// </summary>
        public void ReleaseButton()
        {
            AudioManager.PlaySound("HeavyButtonReleaseButton", "kickoff");
            self.Animator.setAnimation(5);
        }
    }
}
