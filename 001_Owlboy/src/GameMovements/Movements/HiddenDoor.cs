/*
 * Runs a door that opens by shrinking its sprite to nothing and closes by growing it back. It
 * shrinks along its height when it is at least as tall as wide, and along its width otherwise.
 * Arguments choose the start state, a flag that forces an open start, a reverse mode for
 * horizontal doors, and whether a finished opening destroys the sprite. Open and Close only switch
 * the state; Update then resizes the sprite a step per update, and the CurrentState setter applies
 * each state's collision and visibility. The collision box stays solid while the door opens and
 * comes back, pushing characters out, as soon as closing begins.
 */
using System;
using System.Xml.Linq;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class HiddenDoor : BaseEnemyMovement
    {
        /// <summary>
        /// The first defined rectangle, captured once; every add and remove of the door's collision
        /// uses this same area.
        /// </summary>
        readonly Rectangle collisionArea;
        /// <summary>
        /// Full size at construction, taken before the constructor may open the door instantly;
        /// closing grows the sprite back to these values.
        /// </summary>
        readonly int origHeight, origWidth, origX, origY;

        /// <summary>
        /// When set, a finished animated opening destroys the sprite instead of entering Open.
        /// </summary>
        readonly bool openPermanently;

        enum Direction
        {
            Horizontal,
            Vertical
        }
        readonly Direction direction;

        enum State
        {
            Closed,
            Closing,
            Opening,
            Open
        }
        /// <summary>
        /// Backing field for CurrentState. It defaults to Closed, the first member, so the
        /// constructor's CloseInstantly counts as no change and makes no shake or sound.
        /// </summary>
        State m_state;

        /// <summary>
        /// Used only on the horizontal path, in OpenInstantly and in both animated branches of
        /// Update.
        /// </summary>
        readonly bool reverse;

        /// <summary>
        /// Sound pitch. Open starts it at 0, and it climbs by 0.025 toward 0.5; Close starts it at
        /// 0.5, and it drops by 0.025 toward 0. It changes only on the ticks when the sound plays:
        /// every fifth tick while the door is in view.
        /// </summary>
        float pitch;

        public HiddenDoor(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var startOpened = args.GetMaybe<bool>("open").OrElse(false);
            openPermanently = args.GetMaybe<bool>("openPermanently").OrElse(false);
            var flagToCheckToOpen = args.GetMaybe<string>("flag");
            reverse = args.GetMaybe<bool>("reverse").OrElse(false);

            this.collisionArea = self.definedRectangles[0];

            PermanentDeath = true;

            origHeight = self.Height;
            origWidth = self.Width;

            level.effects.PrepareMetalDebris(50);
            direction = self.Width > self.Height ? Direction.Horizontal : Direction.Vertical;

            if (flagToCheckToOpen.HasValue)
            {
                // The flag forces an open start only when it equals 1; otherwise the open argument
                // decides.
                if (level.FlagIs(flagToCheckToOpen.Value, 1))
                {
                    startOpened = true;
                }
            }

            if (startOpened)
            {
                this.OpenInstantly();
            }
            else
            {
                this.CloseInstantly();
            }

            if (self.spriteID.IsNotNull())
            {
                level.AddToNpcList(self);
            }
        }

        State CurrentState
        {
            get
            {
                return m_state;
            }
            set
            {
                switch (value)
                {
                    // Collision comes back at the start of closing and pushes characters aside, so
                    // the gap is blocked before the door finishes growing.
                    case State.Closing:
                        AddCollisions();
                        break;
                    case State.Closed:
                        self.Visible = true;
                        AddCollisions();

                        // Shakes and plays the sound only on a real change into Closed while on
                        // screen. m_state still holds the old state here because it is assigned
                        // after the switch.
                        if ((m_state != value) && self.IsInsideView(level))
                        {
                            level.cam.SetWildShake(9, .25f, 3);
                            AudioManager.PlaySound("HiddenDoorClosed", "crush");
                        }

                        break;
                    // There is no Opening case, so the door keeps its collision until it reaches
                    // Open; at that point it is hidden and the area is removed.
                    case State.Open:
                        self.Visible = false;
                        level.col.RemoveCollisionArea(this.collisionArea);
                        break;
                }

                m_state = value;
            }
        }

        public void Open()
        {
            this.CurrentState = State.Opening;
            this.pitch = 0;
        }
        public void Close()
        {
            this.CurrentState = State.Closing;
            this.pitch = 0.5f;
        }

        public void OpenInstantly()
        {
            if (this.direction == Direction.Vertical)
            {
                this.SetHeight(0, 0);
            }
            else
            {
                this.SetWidth(0, 0);
                if (this.reverse)
                {
                    // A reverse door slides left by its full width, the same total shift that the
                    // animated reverse opening builds up tick by tick.
                    self.X -= self.Width;
                }
            }

            this.CurrentState = State.Open;
        }

        protected void AddCollisions()
        {
            // A collision area wider than tall pushes characters up; otherwise it pushes them
            // left.
            Shift s = (collisionArea.Width > collisionArea.Height ? Shift.Up : Shift.Left);
            level.col.AddCollisionsAndMoveCharacters(collisionArea, s, true);
        }

        public void CloseInstantly()
        {
            if (this.direction == Direction.Vertical)
            {
                this.SetHeight(self.Height, 0);
            }
            else
            {
                this.SetWidth(self.Width, 0);
            }

            this.CurrentState = State.Closed;
        }

        public bool Closing
        {
            get
            {
                return this.CurrentState == State.Closing;
            }
        }

        public bool Opening
        {
            get
            {
                return this.CurrentState == State.Opening;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            switch (this.CurrentState)
            {
                case State.Opening:
                    // Random jitter for as long as the door moves; it is reset to zero only when
                    // closing finishes.
                    self.offsetX = 3 - 6.Randomize();
                    self.offsetY = 3 - 6.Randomize();
                    if (self.IsInsideView(level) && level.ticks % 5 == 0)
                    {
                        AudioManager.PlaySoundPitched("HiddenDoorOpening", "break", pitch, 6f, true);

                        if (pitch < 0.5f)
                        {
                            pitch += .025f;
                        }
                    }

                    bool doneHiding = false;
                    if (this.direction == Direction.Vertical)
                    {
                        // The source Y follows the lost height, so the bottom rows of the texture
                        // are the ones still drawn: a 64-high door at height 62 draws source rows
                        // 2 to 63.
                        int height = self.DestinationRect.Height;
                        height = height.StepTowards(2, 0);
                        this.SetHeight(height, self.Height - height);

                        if (height == 0)
                        {
                            doneHiding = true;
                        }
                    }
                    else
                    {
                        var loc = self.DestinationRect;
                        int nw = loc.Width.StepTowards(2, 0);
                        // Without reverse the source X moves right so the right part of the
                        // texture stays; with reverse the left part stays, and the sprite slides
                        // left by the width lost each tick.
                        int newSourceX = this.reverse ? 0 : self.Width - nw;
                        if (this.reverse)
                        {
                            self.X -= loc.Width - nw;
                        }
                        this.SetWidth(nw, newSourceX);

                        if (nw == 0)
                        {
                            doneHiding = true;
                        }
                    }

                    // Kept visible for the whole opening; the Open state's setter hides it at the
                    // end.
                    self.Visible = true;

                    if (doneHiding)
                    {
                        // A permanent opening ends here with the sprite destroyed, and the door
                        // never enters Open.
                        if (this.openPermanently)
                        {
                            self.destroy();
                        }
                        else
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("HiddenDoorStartOpening", "barsLock");
                            }
                            this.CurrentState = State.Open;
                        }
                        break;
                    }
                    break;
                case State.Closing:
                    self.offsetX = 3 - 6.Randomize();
                    self.offsetY = 3 - 6.Randomize();
                    if (self.IsInsideView(level) && level.ticks % 5 == 0)
                    {
                        AudioManager.PlaySoundPitched("HiddenDoorClosing", "break", pitch, 6f, true);
                        if (pitch > 0)
                        {
                            pitch -= .025f;
                        }
                    }

                    if (this.direction == Direction.Vertical)
                    {
                        int height = self.DestinationRect.Height;
                        height = height.StepTowards(2, origHeight);
                        this.SetHeight(height, self.Height - height);

                        self.Visible = true;

                        // Only a vertical close ends with the small explosions near the bottom
                        // edge; a horizontal close just plays the sound.
                        if (height == origHeight)
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("HiddenDoorClosed", "barsLock");
                                for (int i = 0; i < 5; i++)
                                {
                                    var point = new Vector2(self.RealDestRect.Center.X + 16 - 32, self.RealDestRect.Bottom - 16.Randomize());
                                    level.effects.CreateSmallExplosion(point, self.Layer);
                                }
                            }
                            this.CurrentState = State.Closed;
                            self.offsetX = 0;
                            self.offsetY = 0;
                        }
                    }
                    else
                    {
                        int width = self.DestinationRect.Width;
                        int oldw = width;
                        // Closing uses a step of 6, against 2 when opening.
                        width = width.StepTowards(6, origWidth);
                        int diff = width - oldw;
                        int newSourceX = this.reverse ? 0 : self.Width - width;
                        // Reverse doors slide back right by the width gained, undoing the opening
                        // slide: going from width 0 to 6 raises X by 6.
                        if (this.reverse)
                        {
                            self.X += diff;
                        }
                        this.SetWidth(width, newSourceX);

                        self.Visible = true;

                        if (width == origWidth)
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("HiddenDoorClosed", "barsLock");
                            }
                            this.CurrentState = State.Closed;
                            self.offsetX = 0;
                            self.offsetY = 0;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Destination and source get the same size, so the visible slice is drawn one to one
        /// rather than stretched.
        /// </summary>
        void SetWidth(int neww, int newSourceX)
        {
            self.SetDestinationRectWidth(neww);
            self.TexRenderer.SetSourceRectWidth(neww);
            self.TexRenderer.SetSourceRectX(newSourceX);
        }
        void SetHeight(int newh, int newSourceY)
        {
            self.SetDestinationRectHeight(newh);
            self.TexRenderer.SetSourceRectHeight(newh);
            self.TexRenderer.SetSourceRectY(newSourceY);
        }

        /// <summary>
        /// Removes the door for good: fifteen explosions at random points inside its rectangle,
        /// metal debris, a shake and a sound, then the sprite is destroyed.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < 15; i++)
            {
                var point = new Vector2(self.RealDestRect.X + self.RealDestRect.Width.Randomize(), self.RealDestRect.Y + self.RealDestRect.Height.Randomize());
                level.effects.CreateSmallExplosion(point, level.spriteLayer);
            }
            level.col.RemoveCollisionArea(this.collisionArea);
            level.effects.CreateMetalDebris(self.CenterX, self.CenterY, level.spriteLayer, Rad.Random, 25, 20, baseSpeed: 4, speedOffset: 4);
            level.cam.SetWildShake(12, .25f, 3);
            AudioManager.PlaySound("HiddenDoorDestroy", "sndExplosionSmall2");
            self.destroy();
        }

        /// <summary>
        /// Clearing the area here leaves no solid block behind, however the sprite is destroyed.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            level.col.RemoveCollisionArea(this.collisionArea);
            base.OnDestroy(parent);
        }
    }
}
