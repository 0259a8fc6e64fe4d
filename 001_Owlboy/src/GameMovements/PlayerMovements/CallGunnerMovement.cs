/*
 * Lets the player summon the active gunner companion. A teleport press in Update goes to
 * TryTeleport, which sends every other unlocked gunner off-map to (-1000, -1000). It then either
 * sets the selected gunner down beside the hero through PlaceGunnerNextToOtus, or, when the hero
 * can fly and ProbeForSpace finds room, teleports it into the hero's hands through
 * TeleportIntoHands. Teleport and TeleportAway move the sprite, reset its physics and play sound
 * and a pooled mist effect when on screen. selectedGunner is the shared field the entry points set
 * before Teleport and CreateTeleportEffect read it, while the level object holds the active gunner
 * name, sprite and animator.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Localization;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.PlayerMovements {
    public class CallGunnerMovement : SpriteAnimator {
        /// <summary>
        /// Pool of teleport mist sprites, built with 5 and PremakeTeleportEffect;
        /// CreateTeleportEffect takes sprites from it, and each sprite's TeleportGunnerEffect fades
        /// and destroys it when done.
        /// </summary>
        public Pool<ReuseSprite> TeleportEffectPool { get; private set; }

        private readonly PlatformMovement playerMovement;
        private readonly SpriteList currentLayer;
        /// <summary>
        /// Gunner names the player can't summon: TryTeleport shows a failed teleport for a locked
        /// active gunner and leaves locked gunners where they are when clearing the others.
        /// </summary>
        private readonly HashSet<string> gunnersLockedFromPlayer;
        /// <summary>
        /// Gunner picked by the last teleport or gunner change; Teleport, TeleportIntoHands and a
        /// following CreateTeleportEffect read it, so it must be set before Teleport runs.
        /// </summary>
        private TextureSprite selectedGunner;
        /// <summary>
        /// Only the most recent bubble from Say is kept here, so RemoveBubble can remove just that
        /// one.
        /// </summary>
        private Option<Speech> maybeSpeech;

        public CallGunnerMovement(
                Level level,
                PlatformMovement playerMovement,
                SpriteList currentLayer) : base(level, playerMovement.self) {
            this.playerMovement = playerMovement;
            this.currentLayer = currentLayer;

            // Active from the start, so Update polls teleport input right away.
            active = true;
            movementType = "CallGunner";

            gunnersLockedFromPlayer = new HashSet<string>();
            TeleportEffectPool = new Pool<ReuseSprite>(5, PremakeTeleportEffect);
        }

        /// <summary>
        /// Pool factory: each effect is a 79x96 sprite built with the pool it belongs to and driven
        /// by its own TeleportGunnerEffect, which plays and fades it.
        /// </summary>
        private ReuseSprite PremakeTeleportEffect(Pool<ReuseSprite> pool) {
            const string spriteAssetName = "Effects\\teleportEffect_79x96_strip8";
            ReuseSprite dust = new ReuseSprite(level, pool, spriteAssetName, 79, 96);
            dust.AddAnimator(new TeleportGunnerEffect(level, dust));
            return dust;
        }

        /// <summary>
        /// Adding a name twice or removing an absent one leaves the set unchanged.
        /// </summary>
        public void SetGunnerLockedFromPlayer(string gunnerName, bool locked) {
            if (locked) {
                gunnersLockedFromPlayer.Add(gunnerName);
            }
            else {
                gunnersLockedFromPlayer.Remove(gunnerName);
            }
        }

        /// <summary>
        /// Registers the gunner's GUI icon, then resolves the active name by looking up the unlock
        /// list at the drawer icon's position rather than using gunnerName directly, and makes that
        /// gunner's first IGunner animator the current move; First throws if the sprite has none.
        /// </summary>
        public void ChangeGunner(string gunnerName) {
            level.guiUpdater.AddGunnerIcon(gunnerName);
            level.currentGunner = level.guiUpdater.GetGunnerNumberID(gunnerName);
            var drawerIconPosition = level.guiUpdater.GetDrawerIconPosition(gunnerName);
            level.activeGunnerName = level.GetGunnerFromUnlockList(drawerIconPosition);
            selectedGunner = (TextureSprite)level.npcList[level.activeGunnerName];
            level.CurrentGunnerMove = selectedGunner.SpriteAnimators
                                                    .OfType<IGunner>()
                                                    .First();
        }

        /// <summary>
        /// Does nothing for a name absent from npcList; otherwise makes that gunner current without
        /// touching activeGunnerName and moves it to (x, y) through Teleport.
        /// </summary>
        public void TeleportToPosition(string gunnerName, int x, int y) {
            if (level.npcList.ContainsKey(gunnerName)) {
                selectedGunner = (TextureSprite)level.npcList[gunnerName];
                level.sprGunner = selectedGunner;
                level.CurrentGunnerMove = selectedGunner.SpriteAnimators
                                                        .OfType<IGunner>()
                                                        .First();
                Teleport(x, y);
            }
        }

        /// <summary>
        /// Shows localized text over the current gunner sprite; by default the bubble is centered
        /// horizontally and 100 px up, so a bubble 80 wide gets offset (-40, -100).
        /// </summary>
        public void Say(string text, int destroyDelay = 200, int? offsetX = null, int? offsetY = null) {
            string said = Localizer.Lang.GetString(text);
            var bubble = new Speech(level, level.sprGunner, said, destroyDelay);
            var speechOffsetX = offsetX ?? -bubble.Width / 2;
            var speechOffsetY = offsetY ?? -100;
            bubble.SetOffset(speechOffsetX, speechOffsetY);
            bubble.Show();
            maybeSpeech = bubble;
        }

        public void RemoveBubble() {
            if (maybeSpeech.HasValue) {
                maybeSpeech.Value.Remove();
            }
        }

        /// <summary>
        /// Moves selectedGunner to (x, y) and readies it: mist at the old spot if it was visible,
        /// position and map saved, falling and horizontal speed cleared, teleport animation
        /// started, then sound, camera shake and a following mist at the new spot if visible there.
        /// </summary>
        public void Teleport(int x, int y) {
            bool teleportSoundPlayed = false;

            if (selectedGunner.IsInsideView(level)) {
                CreateTeleportEffect(selectedGunner.CenterX, selectedGunner.CenterY);
            }

            selectedGunner.Visible = true;
            selectedGunner.X = x;
            selectedGunner.Y = y;
            selectedGunner.Alpha = 1f;

            Dictionary<string, GunnerData> gunnerData = level.CurrentPlayerInfo.gunnerData;
            // The entry is looked up by spriteID and written back under the same key once updated.
            GunnerData thisGunner = gunnerData[selectedGunner.spriteID];
            thisGunner.x = selectedGunner.X;
            thisGunner.y = selectedGunner.Y;
            // Saving the map name ties the recorded position to this level.
            thisGunner.mapName = level.fileName;
            gunnerData[selectedGunner.spriteID] = thisGunner;

            var gravity = selectedGunner.MustGetAnimator<Gravity>();
            if (gravity != null) {
                gravity.force = 0.0f;
                gravity.IgnorePlatforms = false;
            }

            var pickupJust = selectedGunner.MustGetAnimator<PickUpNPC>();
            // The pickup's teleport event runs only while the "teleport_mechanic" game flag is
            // absent.
            if (!level.CurrentPlayerInfo.gameFlags.ContainsKey("teleport_mechanic")) {
                pickupJust.doTeleportEvent();
            }
            pickupJust.velocityX = 0.0f;
            pickupJust.Gravity.force = 0.0f;

            var controller = selectedGunner.MustGetAnimator<AnimationController>();
            controller.TeleportationEvent();

            // Visibility is checked again at the new position, so a gunner arriving on screen from
            // off screen still gets sound, shake and mist.
            if (selectedGunner.IsInsideView(level)) {
                if (!teleportSoundPlayed) {
                    // Three named gunners get their own sound; every other gunner gets the default
                    // one.
                    switch (selectedGunner.spriteID) {
                        case "Mechanic":
                            AudioManager.PlaySoundPitched("callGunnerTeleport", "teleport1");
                            break;

                        case "Alphonse":
                            AudioManager.PlaySoundPitched("callGunnerTeleport", "teleport3");
                            break;

                        case "Spiderguy":
                            AudioManager.PlaySoundPitched("callGunnerTeleport", "teleport4");
                            break;

                        default:
                            AudioManager.PlaySoundPitched("callGunnerTeleport", "sndTeleport2");
                            break;
                    }

                    level.heroMove.camera.SetWildShake(6, 0.5f);
                }

                // This mist follows selectedGunner through SetTarget.
                CreateTeleportEffect(selectedGunner.CenterX, selectedGunner.CenterY, true);
            }
        }

        /// <summary>
        /// Releases the sprite from the hero's hands if carried, moves its parts and itself to
        /// (-1000, -1000) and hides it; sound and mist play first, at the old spot, only when it
        /// was on screen. Unlike Teleport, it leaves the saved gunner data as it was.
        /// </summary>
        public void TeleportAway(Sprite sprite) {
            var currentGunner = sprite;
            var pickup = currentGunner.MustGetAnimator<PickUpNPC>();

            if (level.heroMove.CarryingSprite == currentGunner) {
                pickup.DropGunner(currentGunner);
            }
            pickup.PlaceGunnerParts(-1000, -1000);

            if (currentGunner.IsInsideView(level)) {
                AudioManager.PlaySound("callGunnerTeleport", "sndTeleport2");
                CreateTeleportEffect(currentGunner.CenterX, currentGunner.CenterY);
            }
            currentGunner.Visible = false;
            currentGunner.X = -1000;
            currentGunner.Y = -1000;
        }

        public void TeleportAwayCurrentGunner() {
            /* Find Gunner sprite to teleport away */
            if (level.sprGunner != null && level.Unlocks.IsUnlocked(level.activeGunnerName)) {
                TeleportAway(level.sprGunner);
            }
        }

        public void TeleportAwayAllGunners() {
            /* Find Gunner sprite to teleport away */
            foreach (Sprite sprite in level.gunnerList) {
                TeleportAway(sprite);
            }
        }

        /// <summary>
        /// Puts the active gunner in the hero's hands at (x, y). If the hero already carries that
        /// gunner no teleport happens; a different carried gunner is dropped and moved off-map
        /// first.
        /// </summary>
        public void TeleportIntoHands(TextureSprite parent, int x, int y) {
            bool sameGunner = false;
            Sprite carryingSprite = playerMovement.CarryingSprite;
            if (carryingSprite != null) {
                if (carryingSprite.spriteID == level.activeGunnerName) {
                    sameGunner = true;
                }
                else {
                    var carryingGunner = carryingSprite.GetAnimator<PickUpNPC>();
                    carryingGunner.velocityX = 0;
                    carryingGunner.DropGunner(carryingSprite);
                    carryingSprite.X = -1000;
                    carryingSprite.Y = -1000;
                }
            }

            // Rewires the level's current gunner sprite and animators to the active gunner, using
            // its AnimationController as the IGunner.
            if (!sameGunner && level.npcList.ContainsKey(level.activeGunnerName)) {
                selectedGunner = (TextureSprite)level.npcList[level.activeGunnerName];

                var anim = selectedGunner.MustGetAnimator<AnimationController>();
                var pickUpAnim = selectedGunner.MustGetAnimator<PickUpNPC>();

                level.sprGunner = selectedGunner;
                level.CurrentGunnerMovement = anim;
                level.CurrentGunnerMove = (IGunner)anim;

                pickUpAnim.velocityX = 0;
                Teleport(x, y);
            }

            // Also runs when sameGunner is true, picking up whatever selectedGunner holds;
            // pickupEffect is false only for this call and is restored afterward.
            if (selectedGunner != null) {
                var pickup = selectedGunner.GetAnimator<PickUpNPC>();
                pickup.pickupEffect = false;
                bool pickedUpGunner = pickup.PerformPickup(selectedGunner);
                pickup.pickupEffect = true;

                if (pickedUpGunner) {
                    /* Auto-stand-up feature */
                    Gravity grav = playerMovement.PlayerGravity;
                    // Stands the hero up when grounded with open headroom. It raises the hero 1 px
                    // at a time, up to (height + 2) / 2 of the gunner's collision height, and
                    // steps back 1 px at the first ceiling contact; for a height of 30 that allows
                    // up to 16 px. BounceUp follows in either case.
                    if (grav.CheckBottom(null) && !grav.CheckTop(null)) {
                        for (int i = (selectedGunner.collisionDefinition.Height + 2) / 2; i > 0;
                            i--) {
                            level.hero.Y--;
                            if (grav.CheckTop(null)) {
                                level.hero.Y++;
                                break;
                            }
                        }

                        level.heroMove.BounceUp();
                    }
                }
            }
        }

        /// <summary>
        /// Result of ProbeForSpace: whether the gunner fits, and the adjusted position to teleport
        /// it to.
        /// </summary>
        public struct TeleportProbe {
            public bool CanTeleport;
            public int TargetX;
            public int TargetY;

            public TeleportProbe(bool canTeleport, int x, int y) {
                this.CanTeleport = canTeleport;
                this.TargetX = x;
                this.TargetY = y;
            }
        }

        /// <summary>
        /// Checks whether the gunner fits near the hero. The gunner starts at the hero's position
        /// with its Gravity detectors copied from the hero's, and each pass steps every detector
        /// edge back toward the gunner's own size. A blocked side is held back and the gunner is
        /// shifted away from it, while both sides of one axis blocked in the same pass means it is
        /// stuck. Position and detectors are restored before returning, and the x and y arguments
        /// are replaced by the result.
        /// </summary>
        private TeleportProbe ProbeForSpace(Gravity grav, int x, int y) {
            const int targetX = 8, targetY = 8;
            TextureSprite gunner = grav.self;
            var originalPos = gunner.Pos;
            var origLeft = grav.detectorLeft;
            var origRight = grav.detectorRight;
            var origBottom = grav.detectorBottom;
            var origTop = grav.detectorTop;

            grav.detectorLeft = level.heroMove.gravity.detectorLeft;
            grav.detectorRight = level.heroMove.gravity.detectorRight;
            grav.detectorBottom = level.heroMove.gravity.detectorBottom;
            grav.detectorTop = level.heroMove.gravity.detectorTop;

            gunner.X = level.hero.X;
            gunner.Y = level.hero.Y;

            bool success = false;
            // Loops until stuck or until GrownToSize reports every outer edge back at its original
            // value.
            while (!success && !GrownToSize(grav, origLeft, origRight, origBottom, origTop)) {
                /* Grow in X-Axis */
                bool growLeftDone = false, growRightDone = false;
                var detectLeft = grav.detectorLeft;
                grav.detectorLeft.X = Utility.StepTowards(grav.detectorLeft.X, targetX, origLeft.X);
                // widthDiffLeft is how far this step moved the left edge.
                int widthDiffLeft = grav.detectorLeft.X - detectLeft.X;

                // On a hit, the gunner moves by the opposite of that step and the left detector
                // goes back to its previous value; otherwise the top and bottom detectors extend
                // their left edge by the same amount to keep matching.
                if (grav.CheckLeft()) {
                    grav.self.X -= widthDiffLeft;
                    grav.detectorLeft = detectLeft;
                    growLeftDone = true;
                }
                else {
                    grav.detectorTop.X += widthDiffLeft;
                    grav.detectorTop.Width -= widthDiffLeft;
                    grav.detectorBottom.X += widthDiffLeft;
                    grav.detectorBottom.Width -= widthDiffLeft;
                }

                var detectRight = grav.detectorRight;
                grav.detectorRight.X = Utility.StepTowards(grav.detectorRight.X, targetX, origRight.X);
                int widthDiffRight = grav.detectorRight.X - detectRight.X;

                // Mirrors the left side: a hit shifts the gunner back by the step, otherwise top
                // and bottom widen on the right.
                if (grav.CheckRight()) {
                    grav.self.X -= widthDiffRight;
                    grav.detectorRight = detectRight;
                    growRightDone = true;
                }
                else {
                    grav.detectorTop.Width += widthDiffRight;
                    grav.detectorBottom.Width += widthDiffRight;
                }

                /* Grow in Y-Axis */
                bool growTopDone = false, growBottomDone = false;
                // Vertical growth follows the same pattern, with the side detectors following the
                // top and bottom edges.
                var detectTop = grav.detectorTop;
                grav.detectorTop.Y = Utility.StepTowards(grav.detectorTop.Y, targetY, origTop.Y);
                int heightDiffTop = grav.detectorTop.Y - detectTop.Y;

                if (grav.CheckTop()) {
                    grav.self.Y -= heightDiffTop;
                    grav.detectorTop = detectTop;
                    growTopDone = true;
                }
                else {
                    grav.detectorLeft.Y += heightDiffTop;
                    grav.detectorLeft.Height -= heightDiffTop;
                    grav.detectorRight.Y += heightDiffTop;
                    grav.detectorRight.Height -= heightDiffTop;
                }

                var detectBottom = grav.detectorBottom;
                grav.detectorBottom.Y = Utility.StepTowards(grav.detectorBottom.Y, targetY, origBottom.Y);
                int heightDiffBottom = grav.detectorBottom.Y - detectBottom.Y;

                if (grav.CheckBottom()) {
                    grav.self.Y -= heightDiffBottom;
                    grav.detectorBottom = detectBottom;
                    growBottomDone = true;
                }
                else {
                    grav.detectorLeft.Height += heightDiffBottom;
                    grav.detectorRight.Height += heightDiffBottom;
                }

                // success marks the gunner as stuck; it ends the loop and is inverted into
                // CanTeleport, so a teleport is allowed only when the detectors regrew fully
                // without such a block.
                if (growLeftDone && growRightDone) {
                    success = true;
                }

                if (growTopDone && growBottomDone) {
                    success = true;
                }
            }


            x = grav.self.X;
            y = grav.self.Y;
            gunner.SetPosition(originalPos);
            grav.detectorLeft = origLeft;
            grav.detectorRight = origRight;
            grav.detectorBottom = origBottom;
            grav.detectorTop = origTop;
            return new TeleportProbe(!success, x, y);
        }

        /// <summary>
        /// True once each detector's outer edge (left of left, right of right, bottom of bottom,
        /// top of top) matches its original.
        /// </summary>
        bool GrownToSize(Gravity grav, Rectangle origLeft, Rectangle origRight, Rectangle origBot,
                         Rectangle origTop) {
            return
                grav.detectorLeft.Left == origLeft.Left &&
                grav.detectorRight.Right == origRight.Right &&
                grav.detectorBottom.Bottom == origBot.Bottom &&
                grav.detectorTop.Top == origTop.Top;
        }

        /// <summary>
        /// Turns carrying on or off for every gunner that has a PickUpNPC; gunners without one are
        /// skipped.
        /// </summary>
        public void SetGunnerPickupsActive(bool activate) {
            foreach (Sprite gunner in level.gunnerList) {
                Option<PickUpNPC> maybePickup = gunner.TryGetAnimator<PickUpNPC>();
                if (maybePickup.HasValue) {
                    maybePickup.Value.active = activate;
                }
            }
        }

        /// <summary>
        /// Y triggers a teleport only while no gunner is carried. When Y didn't trigger and nothing
        /// is carried, RT is checked and fromGround is set unless mouse control is on, so RT, and
        /// the P2 button after it, request the into-hands teleport. Any request runs only if the
        /// hero may teleport and isn't stunned.
        /// </summary>
        public override void Update(Sprite parent) {
            base.Update(parent);

            if (active) {
                Input state = Input.State;
                bool shouldTeleport = state.YPressed && !playerMovement.IsCarryingGunner();
                bool fromGround = false;
                if (!shouldTeleport && !playerMovement.IsCarryingGunner()) {
                    shouldTeleport = state.RTPressed;
                    if (!Input.mouseControl) {
                        fromGround = true;
                    }
                }

                if (!shouldTeleport &&
                    Input.P2active) // Legacy Support for P2 on multis to Teleport
                {
                    // Edge detection, pressed now and released last frame, so holding the button
                    // fires once.
                    shouldTeleport = Input.buttonsP2.Y == ButtonState.Pressed &&
                                     Input.lastButtonsP2.Y == ButtonState.Released;
                }

                if (shouldTeleport && playerMovement.canTeleport &&
                    !playerMovement.StunMove.active) {
                    TryTeleport(parent, fromGround);
                }
            }
        }

        /// <summary>
        /// Places one pooled mist at (x, y) on currentLayer, doing nothing if the pool yields none;
        /// with followTarget it tracks selectedGunner, so that field must already hold the gunner
        /// just teleported.
        /// </summary>
        public void CreateTeleportEffect(int x, int y, bool followTarget = false) {
            Option<ReuseSprite> maybeEffect = TeleportEffectPool.PlaceParticle(x, y, currentLayer);
            if (followTarget && maybeEffect.HasValue) {
                var mist = maybeEffect.Value.MustGetAnimator<TeleportGunnerEffect>();
                mist.SetTarget(selectedGunner);
            }
        }

        /// <summary>
        /// Tries to stand the active gunner beside the hero on the side it faces, nudging it out of
        /// walls, up small ledges and down onto a floor. If no spot works it plays an error sound,
        /// restores the position and returns false; otherwise it teleports there and returns true.
        /// It returns false silently when the active gunner isn't in npcList.
        /// </summary>
        public bool PlaceGunnerNextToOtus() {
            TextureSprite hero = level.hero;
            Gravity heroMove = level.heroMove.PlayerGravity;

            bool characterFacingRight = hero.flipped == SpriteEffects.None;
            int x = hero.X;
            int y = hero.Y;
            Option<Sprite> maybeGunner = level.npcList.GetMaybe(level.activeGunnerName);

            if (maybeGunner.HasValue) {
                Sprite gunner = maybeGunner.Value;
                Vector2 originalPos = gunner.Pos;
                // Starting from the hero's position, the offsets line up the gunner's facing-side
                // detector and bottom detector with the hero's, so their feet are level.
                gunner.SetPosition(x, y);
                Gravity gunnerGrav = gunner.MustGetAnimator<Gravity>();

                Rectangle gunnerCollider =
                    characterFacingRight ? gunnerGrav.detectorRight : gunnerGrav.detectorLeft;
                Rectangle heroCollider =
                    characterFacingRight ? heroMove.detectorRight : heroMove.detectorLeft;
                int xOffset = heroCollider.X - gunnerCollider.X;

                int yOffset = heroMove.detectorBottom.Y - gunnerGrav.detectorBottom.Y;
                gunner.X += xOffset;
                gunner.Y += yOffset;

                bool collL = gunnerGrav.CheckLeft();
                bool collR = gunnerGrav.CheckRight();
                bool collB = gunnerGrav.CheckBottom();
                bool collT = gunnerGrav.CheckTop();

                // Only a block on both sides counts as stuck in a wall; the gunner is then lifted
                // up to 50 px until one side clears, and the placement fails if none does.
                bool overlappingWalls = ((collL) & (collR));
                bool overlappingFloor = collT;

                bool fixedvv = true;
                if (overlappingWalls) {
                    int i;
                    fixedvv = false;
                    for (i = 50; i > 0; i--)
                    {
                        gunner.Y--;
                        collL = gunnerGrav.CheckLeft();
                        collR = gunnerGrav.CheckRight();
                        overlappingWalls = ((collL) & (collR));
                        if (!overlappingWalls) {
                            fixedvv = true;
                            y = this.self.Y;
                            break;
                        }
                    }
                }

                // Walks the gunner up to 20 px in the facing direction. A blocked step lifts it 1
                // px and retries without using up a step, letting it climb ledges; the lift is
                // undone and walking stops once the head hits a ceiling or the other stop checks
                // trigger, such as the 50-px lift budget in xyy running out.
                int k;
                k = 20;
                int dir = characterFacingRight ? 1 : -1;

                int xyy = 50;
                int dirOffset = 0;

                while (k > 0)
                {
                    bool overlappedHorizontal = false;
                    gunner.X += dir;
                    if (( characterFacingRight && gunnerGrav.CheckRight()) ||
                        (!characterFacingRight && gunnerGrav.CheckLeft()))
                    {
                        gunner.X -= dir;
                        overlappedHorizontal = true;
                    }

                    if (overlappedHorizontal)
                    {
                        bool itriedtolookathte = (xyy <= 0);
                        gunner.Y--;
                        dirOffset++;
                        xyy--;
                        if (gunnerGrav.CheckTop())
                        {
                            itriedtolookathte = true;
                        }

                        bool scousethisway = (xyy <= 0 && characterFacingRight && gunnerGrav.CheckRight()) ||
                                             (!characterFacingRight && gunnerGrav.CheckLeft());
                        if (itriedtolookathte || scousethisway)
                        {
                            gunner.Y+= dirOffset;
                            break;
                        }

                        
                        continue;
                    }

                    k--;
                }

                // If the top was blocked at the start and the wall fix held, the gunner drops up
                // to 50 px to the first floor contact and then 1 px back; the spot counts only if
                // the head is clear there.
                if (overlappingFloor && fixedvv)
                {
                    fixedvv = false;
                    int veghtr = 50;
                    while (veghtr > 0)
                    {
                        
                        veghtr--;
                        gunner.Y++;
                        collB = gunnerGrav.CheckBottom();
                        if (collB)
                        {
                            collT = gunnerGrav.CheckTop();
                            if (!collT)
                            {
                                fixedvv = true;
                            }

                            gunner.Y--;
                            break;
                        }
                    }
                }

                if (!fixedvv) {
                    AudioManager.PlaySound("error", "sndError");
                    gunner.SetPosition(originalPos);
                    return false;
                }

                // Lifts the gunner up to 20 px, stopping 1 px below any ceiling, before handing
                // the spot to TeleportToPosition.
                for (int i = 20; i > 0; i--)
                {
                    gunner.Y--;
                    if (gunnerGrav.CheckTop())
                    {
                        gunner.Y++;
                        break;
                    }
                }
                x = gunner.X;
                y = gunner.Y;

                TeleportToPosition(level.activeGunnerName, x, y);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing while input is disabled, unless cutscene teleports are allowed, or while an
        /// item is held. A teleport that isn't ready, a missing name or a locked gunner shows a
        /// failed teleport on the GUI. If the hero carries the selected gunner, it is sent away
        /// with a spin attack; otherwise every other unlocked gunner is cleared off-map and the
        /// selected one is placed.
        /// </summary>
        public void TryTeleport(Sprite parent, bool intoHandsFromGround = false) {
            if ((!(bool)playerMovement.InputDisabled || playerMovement.canTeleportGunnerInCutscene)
                && playerMovement.itemGrabbed == null) {
                string selectedGunnerName = level.activeGunnerName;

                if (level.IsTeleportReady &&
                    selectedGunnerName.IsNotNull() &&
                    !gunnersLockedFromPlayer.Contains(selectedGunnerName)) {
                    selectedGunner = level.npcList[selectedGunnerName] as TextureSprite;

                    /* If we're not carrying the selected gunner, then proceed. */
                    if (selectedGunner !=
                        playerMovement.CarryingSprite as
                            TextureSprite)
                    {
                        /* teleport all gunners away */
                        foreach (Sprite currentGunner in level.gunnerList) {
                            if (gunnersLockedFromPlayer.Contains(currentGunner.spriteID)) {
                                continue;
                            }
                            var currentPickup =
                                currentGunner.GetAnimator<PickUpNPC>();
                            // Every unlocked gunner, selected one included, is released first; the
                            // others are then parked at (-1000, -1000) and that spot is saved for
                            // this map.
                            currentPickup.DropGunner(currentGunner);

                            if (currentGunner != selectedGunner) {
                                currentGunner.X = -1000;
                                currentGunner.Y = -1000;
                                currentPickup.PlaceGunnerParts(-1000, -1000);
                                Dictionary<string, GunnerData> gunnerData =
                                    level.CurrentPlayerInfo.gunnerData;
                                GunnerData thisGunner =
                                    gunnerData[currentGunner.spriteID];
                                thisGunner.x = currentGunner.X;
                                thisGunner.y = currentGunner.Y;
                                thisGunner.mapName = level.fileName;
                                gunnerData[currentGunner.spriteID] = thisGunner;
                            }
                        }

                        /* place the gunner next to Otus if he is grounded, otherwise into his hands while flying. */
                        Gravity heroGravity = level.heroMove.PlayerGravity;
                        // Refreshes the hero gravity's collision flags; collision[3] is then read
                        // as the grounded flag.
                        level.col.CheckBottom(self, heroGravity);


                        // Grounded, with no request for hands: set the gunner down beside the
                        // hero. Otherwise a hero that can fly is set flying and gets the gunner in
                        // its hands if ProbeForSpace finds room, and a hero that can't fly falls
                        // back to placing it beside himself.
                        if (heroGravity.collision[3] && !intoHandsFromGround) {
                            PlaceGunnerNextToOtus();
                            playerMovement.CarryingSprite = null;
                        }
                        else if (playerMovement.CanFly) {
                            playerMovement.IsFlying = true;
                            var gunnerGrav = selectedGunner.GetAnimator<Gravity>();
                            TeleportProbe destination =
                                ProbeForSpace(gunnerGrav, parent.X,
                                              parent.collisionRect.Y + 100);
                            if (destination.CanTeleport) {
                                TeleportIntoHands(self, destination.TargetX,
                                                  destination.TargetY);
                            }
                        }
                        else {
                            PlaceGunnerNextToOtus();
                            playerMovement.CarryingSprite = null;
                        }
                    }
                    else {
                        TeleportAway(playerMovement.CarryingSprite);
                        playerMovement.PerformSpinAttack();
                    }
                }
                else {
                    level.guiUpdater.cooldownGunner.FailTeleport();
                }
            }
        }

        /// <summary>
        /// Scatters amount dust particles over spawnRect on the sprite layer, each set up by
        /// StartDustCloud.
        /// </summary>
        private void CreateDustCloud(int amount, Rectangle spawnRect) {
            level.effects.Dusts.PlaceSeveral(spawnRect, amount, level.spriteLayer, StartDustCloud);
        }

        /// <summary>
        /// Gives each dust particle a random scale, a randomized upward drift with light gravity
        /// and horizontal friction, and a random horizontal speed.
        /// </summary>
        private void StartDustCloud(ReuseSprite dust) {
            dust.SetScale(0.5f + Utility.Randomize(0.5f));
            var anim = dust.MustGetAnimator<ParticleMovement>();
            anim.vspeed = -0.5f - Utility.Randomize(0.5f);
            anim.gravity = 0.005f;
            anim.frictionX = 0.05f;
            anim.hspeed = 1f - Utility.Randomize(2f);
        }
    }
}
