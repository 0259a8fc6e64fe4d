/*
 * Runs a ferry that rests beside named dock sprites, slides in when summoned, collects items
 * dropped on its deck and carries the hero on a voyage. It owns the ferryman and underlay sprites,
 * which it mirrors when flipped, and it keeps a hidden state in step with FerryManMovement. Docks
 * are found by id in the level's NPC list, so they must be registered before LoadAdditionalContent
 * or AppearAtDock runs. Update places the attached sprites, then handles either the approach to
 * the dock or the deck item scan. Once StartVoyage sets a target, Update also moves toward it
 * while holding the hero at a fixed offset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class Ferry : SpriteAnimator
    {
        private readonly TextureSprite sprFerryMan;
        private readonly TextureSprite underlay;
        private readonly ShakerMovement shakeMove;
        private readonly BobbingMovement bobMove;
        /// <summary>
        /// Items resting on the deck. An item is added only once, and at most one item picked up by
        /// the hero leaves the list per update.
        /// </summary>
        private readonly List<PickUpItem> pickupList;

        /// <summary>
        /// The dock the ferry sits at or is heading for. It is null during a voyage, and also null
        /// when currentDockId names no TextureSprite.
        /// </summary>
        private TextureSprite currentDock;
        private string currentDockId;
        private float xSpeed;
        private int travelDelay;
        /// <summary>
        /// A value of -1 means no voyage. StartVoyage sets a real target.
        /// </summary>
        private int travelTargetX = -1;
        /// <summary>
        /// The hero's offset from the ferry, captured when the voyage starts.
        /// </summary>
        private Vector2 relativeHeroPos;
        /// <summary>
        /// The unrounded X, so that speeds below one pixel per update still move the ferry. self.X
        /// is its truncation.
        /// </summary>
        private float posX;
        private bool m_hidden;

        public FerryManMovement FerryMan { get; private set; }

        public Ferry(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            posX = self.X;
            bobMove = new BobbingMovement(level, self);
            self.AddAnimator(bobMove);

            underlay = TextureSprite.CreateSprite(_spriteHandler, "Misc\\boatUnderlay_233x46",
                233, 46, self.X + 3, self.Y - 64, level.spriteLayer, true);
            underlay.setOriginBottom();

            sprFerryMan = TextureSprite.CreateSprite(_spriteHandler, "Characters\\Ferryman\\spr_Ferryman_63x74",
                63, 74, self.X - 81, self.Y - 67, level.spriteLayer, true);
            sprFerryMan.setOriginBottom();

            FerryMan = new FerryManMovement(level, sprFerryMan, this);
            // args[1] is the event the ferryman starts when talked to, and args[0] is the starting
            // dock id.
            FerryMan.SetVoyageInfo(args[1]);

            sprFerryMan.AddAnimator(FerryMan);

            self.SetCollisionDefinition(-80, -68, 180, 20);

            self.ObstacleCollisionList = new Rectangle[2];
            self.ObstacleCollisionList[0] = new Rectangle(-100, -63, 210, 40);
            self.ObstacleCollisionList[1] = new Rectangle(110, -90, 16, 32);

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
            pickupList = new List<PickUpItem>();

            level.AddToObstacleList(self);

            currentDockId = args[0];
        }

        public override void LoadAdditionalContent()
        {
            // Docking at the starting dock happens here rather than in the constructor, because
            // the dock must already be in the NPC list.
            if (Utility.IsNotNull(currentDockId))
            {
                currentDock = level.npcList[currentDockId] as TextureSprite;
                if (currentDock != null)
                {
                    bobMove.active = false;
                    xSpeed = 0f;

                    self.ObstacleEnabled = true;
                    self.UpdateOffscreen = false;
                    // The ferry faces opposite to the dock and sits 200 px to its side, 55 px
                    // below it. For example, a dock at X 1000 puts a flipped ferry at 1200 and an
                    // unflipped one at 800.
                    self.IsFlipped = !currentDock.IsFlipped;

                    sprFerryMan.IsFlipped = self.IsFlipped;
                    underlay.IsFlipped = self.IsFlipped;
                    self.Y = currentDock.Y + 55;

                    if (self.IsFlipped)
                    {
                        self.X = currentDock.X + 200;
                    }
                    else
                    {
                        self.X = currentDock.X - 200;
                    }

                    // posX must follow every direct write to self.X; otherwise the next movement
                    // step would jump back to the old value.
                    posX = self.X;
                }
            }

            base.LoadAdditionalContent();
        }

        public bool Hidden
        {
            get { return m_hidden; }
            // Only a real change acts. This ends the mutual calls with FerryManMovement.Hidden:
            // each side stores its flag before calling the other, so the return call sees no
            // change.
            set
            {
                if (m_hidden != value)
                {
                    m_hidden = value;
                    var showFactor = !value;
                    // Hiding stops updates, deactivates the three sprites and removes deck
                    // collision. Unlike Hide, it leaves visibility untouched.
                    active = showFactor;
                    self.Active = showFactor;
                    self.ObstacleEnabled = showFactor;
                    sprFerryMan.Active = showFactor;
                    underlay.Active = showFactor;
                    FerryMan.Hidden = value;
                }
            }
        }

        /// <summary>
        /// Hide and Show only stop or restart updates and toggle visibility. The obstacle flag and
        /// the hidden state are left as they are, and Show also restores full alpha.
        /// </summary>
        public void Hide()
        {
            active = false;
            self.Visible = false;
            sprFerryMan.Visible = false;
            underlay.Visible = false;
        }

        public void Show()
        {
            active = true;
            self.Visible = true;
            sprFerryMan.Visible = true;
            underlay.Visible = true;
            self.Alpha = 1f;
            sprFerryMan.Alpha = 1f;
            underlay.Alpha = 1f;
        }

        public override void Update(Sprite parent)
        {
            // An inactive ferry skips everything, including carrying the hero.
            if (!active) return;

            // Flipping mirrors the ferryman and underlay offsets around the ferry's X.
            if (self.IsFlipped)
            {
                sprFerryMan.SetPosition(self.X + 81, self.Y - 67);
                underlay.SetPosition(self.X - 3, self.Y - 64);
            }
            else
            {
                sprFerryMan.SetPosition(self.X - 81, self.Y - 67);
                underlay.SetPosition(self.X + 3, self.Y - 64);
            }

            sprFerryMan.Offset = self.Offset;
            underlay.Offset = self.Offset;

            if (currentDock != null)
            {
                // A non-zero xSpeed means an approach to currentDock is under way. Zero means the
                // ferry is docked, which is when deck items are scanned.
                if (Utility.Abs(xSpeed) > 0f)
                {
                    posX = posX + xSpeed;
                    self.X = (int) posX;

                    if (xSpeed > 0f)
                    {
                        // An approach from the left stops 200 px left of the dock. For example,
                        // appearing at 500 for a dock at 1000 with xSpeed 1, the ferry moves until
                        // X reaches 801 and is then clamped to 800.
                        if (self.X > currentDock.X - 200)
                        {
                            self.X = currentDock.X - 200;
                            posX = self.X;
                            xSpeed = 0f;

                            // The landing shake and sound happen only when the ferry is on screen.
                            // Bobbing stops and the deck becomes solid again either way.
                            if (self.IsInsideView(level))
                            {
                                shakeMove.SetShakeAmount(0f, 3f, true);
                                AudioManager.PlaySound("FerryShakeLanding", "crush2");
                            }

                            bobMove.active = false;
                            self.ObstacleEnabled = true;
                            self.UpdateOffscreen = false;
                        }
                    }
                    else if (self.X < currentDock.X + 200)
                    {
                        // This is the mirror case: an approach from the right stops 200 px right
                        // of the dock.
                        self.X = currentDock.X + 200;
                        posX = self.X;
                        xSpeed = 0f;

                        if (self.IsInsideView(level))
                        {
                            shakeMove.SetShakeAmount(0f, 3f, true);
                            AudioManager.PlaySound("FerryLandingShake", "crush2");
                        }

                        bobMove.active = false;
                        self.ObstacleEnabled = true;
                        self.UpdateOffscreen = false;
                    }
                }
                else
                {
                    // An item counts only if it touches the ferry, rests on a surface and is not
                    // held by the hero. Each new item triggers a shake and a grab sound.
                    FastClearList<Sprite> closeSprites = level.pickupSearcher.GetCloseSprites(self);
                    foreach (var check in closeSprites)
                    {
                        if (check.collisionRect.Intersects(self.collisionRect))
                        {
                            var pickup = check.TryGetAnimator<PickUpItem>();
                            if (pickup.HasValue)
                            {
                                var item = pickup.Value;
                                if (item.Gravity.BottomCollision && !item.IsHeroPickedUp && !pickupList.Contains(item))
                                {
                                    pickupList.Add(item);
                                    shakeMove.SetShakeAmount(0f, 3f, true);
                                    AudioManager.PlaySound("FerryGetItem", "sndGrab2");
                                }
                            }
                        }
                    }

                    // Removing an item ends the loop at once, because continuing a foreach over a
                    // List after changing it would throw. Any other picked-up items leave on later
                    // updates.
                    foreach (PickUpItem pickUp in pickupList)
                    {
                        if (pickUp.IsHeroPickedUp)
                        {
                            pickupList.Remove(pickUp);
                            break;
                        }
                    }
                }
            }

            // On a voyage, the ferry first stays still for 45 updates and starts bobbing at the
            // end of that delay. It then eases xSpeed by 0.015 per update toward 2 or -2,
            // depending on which side of the target it is on.
            if (travelTargetX != -1)
            {
                if (travelDelay > 0)
                {
                    --travelDelay;

                    if (travelDelay <= 0)
                    {
                        bobMove.active = true;
                    }
                }
                else
                {
                    // From rest, reaching the full speed of 2 takes 134 updates, since 2 / 0.015
                    // is about 133.3.
                    if (self.X < travelTargetX)
                    {
                        xSpeed = Utility.StepTowards(xSpeed, 0.015f, 2f);
                    }
                    else
                    {
                        xSpeed = Utility.StepTowards(xSpeed, 0.015f, -2f);
                    }

                    posX = posX + xSpeed;
                    self.X = (int) posX;
                }

                // The hero is set at the saved offset on every update so it rides along.
                // StartVoyage switches off the hero's gravity for this.
                level.hero.SetPosition(self.Pos + relativeHeroPos);
                level.hero.Offset = self.Offset;
            }

            base.Update(parent);
        }

        /// <summary>
        /// This does nothing if dockId is already the current dock, so repeated calls ring the bell
        /// only once. Otherwise the ferry appears at appearX at dock height, bobbing and not solid,
        /// and drifts 1 px per update toward the dock, facing its travel direction. Update then
        /// finishes the approach.
        /// </summary>
        public void AppearAtDock(string dockId, int appearX)
        {
            if (currentDockId != dockId)
            {
                AudioManager.PlaySoundPitched("FerryAppearAtDock", "ferryBell", 0.2f, 3f, true);
                currentDockId = dockId;
                // dockId must name a TextureSprite in the NPC list, because its Y is read on the
                // next line.
                currentDock = level.npcList[dockId] as TextureSprite;
                self.SetPosition(appearX, currentDock.Y + 55);
                self.UpdateOffscreen = true;
                posX = appearX;
                bobMove.active = true;
                self.ObstacleEnabled = false;

                if (appearX < currentDock.X)
                {
                    xSpeed = 1f;
                    self.IsFlipped = false;
                    sprFerryMan.IsFlipped = false;
                    underlay.IsFlipped = false;
                }
                else
                {
                    xSpeed = -1f;
                    self.IsFlipped = true;
                    sprFerryMan.IsFlipped = true;
                    underlay.IsFlipped = true;
                }
            }
        }

        /// <summary>
        /// posX is resynced first because self.X may have been changed elsewhere. Clearing the dock
        /// turns off the docking and pickup branch in Update for the duration of the voyage.
        /// </summary>
        public void StartVoyage(int newTravelTargetX)
        {
            posX = self.X;
            travelTargetX = newTravelTargetX;
            shakeMove.SetShakeAmount(0f, 3f, true);
            AudioManager.PlaySound("FerryStartVoyage", "crush2");
            travelDelay = 45;
            self.ObstacleEnabled = true;
            self.UpdateOffscreen = true;
            relativeHeroPos = level.hero.Pos - self.Pos;
            currentDockId = "";
            currentDock = null;
            level.heroMove.gravity.active = false;
        }
    }
}
