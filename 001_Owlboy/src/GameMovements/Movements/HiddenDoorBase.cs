/*
 * Drives a door that slides between closed and open using openFactor, which is 1 when closed and 0
 * when open. Open and Close only set the state. Each Update then moves openFactor by 0.01, so a
 * full move takes about 100 updates, and calls UpdatePos, which subclasses override to place the
 * sprite. Collision is added, pushing characters aside, only once the door is fully closed, and
 * removed only once it is fully open. OnOpen, OnClose and CloseEffect are hooks for subclasses.
 */
using System;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class HiddenDoorBase : SpriteAnimator
    {
        protected enum State
        {
            Closed,
            Closing,
            Opening,
            Open
        }
        protected State currentState;

        /// <summary>
        /// Ranges from 0 (open) to 1 (closed) and sets both the position and the strength of the
        /// shake.
        /// </summary>
        protected float openFactor;

        protected Vector2 origPos;
        protected Rectangle collisionArea;

        public HiddenDoorBase(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // origPos lies one full width and height back from the placed position. The placed
            // position is the closed one, and the subclasses slide the sprite between the two.
            this.origPos.X = self.X - self.Width;
            this.origPos.Y = self.Y - self.Height;
            this.collisionArea = self.definedRectangles[0];

            level.effects.PrepareMetalDebris(50);
            // currentState defaults to Closed, so only a true first argument starts the door open.
            if (args.Count > 0)
            {
                var startOpened = Parse.AsBool(args[0]);
                if (startOpened)
                {
                    this.currentState = State.Open;
                }
            }

            if (self.spriteID.IsNotNull())
            {
                level.AddToNpcList(self);
            }
        }

        /// <summary>
        /// Placement waits until here, after all constructors have run, so overrides such as
        /// HiddenDoorVertical's can rely on fields set in their own constructors.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            if (this.currentState == State.Open)
            {
                this.OpenInstantly();
            }
            else
            {
                this.CloseInstantly();
            }

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Only the direction changes; a door reversed mid-move carries on from its current
        /// openFactor.
        /// </summary>
        public virtual void Open()
        {
            this.currentState = State.Opening;
        }
        public virtual void Close()
        {
            this.currentState = State.Closing;
        }

        public virtual void OpenInstantly()
        {
            this.openFactor = 0;
            this.currentState = State.Open;
            level.col.RemoveCollisionArea(this.collisionArea);
        }

        public virtual void CloseInstantly()
        {
            this.openFactor = 1;
            this.currentState = State.Closed;
            this.AddCollisions();
        }

        protected void AddCollisions()
        {
            Shift s = (collisionArea.Width > collisionArea.Height ? Shift.Up : Shift.Left);
            level.col.AddCollisionsAndMoveCharacters(collisionArea, s, true);
        }

        public virtual void CloseEffect()
        {
            AudioManager.PlaySound("HiddenDoorBaseCloseEffect", "barsLock");
            level.cam.SetWildShake(12, .25f, 3);
        }

        /// <summary>
        /// Fifteen explosions at random points over the sprite, the collision removed, debris, a
        /// shake and a sound, then the sprite is destroyed.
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
            AudioManager.PlaySound("HiddenDoorBaseDestroy", "sndExplosionSmall2");
            self.destroy();
        }

        public override void OnDestroy(Sprite parent)
        {
            level.col.RemoveCollisionArea(this.collisionArea);
            base.OnDestroy(parent);
        }

        /// <summary>
        /// The base leaves the sprite where it is; subclasses move it according to openFactor.
        /// </summary>
        protected virtual void UpdatePos()
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            switch (this.currentState)
            {
                case State.Closing:
                    if (level.ticks % 2 == 0)
                    {
                        // Shake amplitude eases from 7 when open down to 2 when closed: openFactor
                        // 0 gives 2 + 5, and openFactor 1 gives 2 + 0. The offsets are refreshed
                        // every second tick.
                        float factor = 2 + Tween.ByFunction(5, 0, this.openFactor, Tween.EaseOutSine);
                        self.offsetX = (int)( factor - (factor * 2).Randomize() );
                        self.offsetY = (int)( factor - (factor * 2).Randomize() );
                    }

                    if (self.IsInsideView(level) && level.ticks % 5 == 0)
                    {
                        // Pitch is openFactor / 2, between 0 and 0.5, so the sound rises as the
                        // door closes and falls as it opens.
                        var pitchFactor = this.openFactor / 2;
                        AudioManager.PlaySoundPitched("HiddenDoorBaseClosing", "break", pitchFactor, 5.5f, true);
                    }

                    this.openFactor += .01f;
                    this.UpdatePos();

                    // The checks use >= and <= because repeated 0.01 float steps may not land
                    // exactly on 1 or 0.
                    if (this.openFactor >= 1)
                    {
                        // Effects play only in view. OnClose then runs before the state becomes
                        // Closed and the collision is restored.
                        if (self.IsInsideView(level))
                        {
                            this.CloseEffect();
                        }
                        this.OnClose();
                        this.currentState = State.Closed;
                        this.AddCollisions();
                        self.offsetX = 0;
                        self.offsetY = 0;
                    }
                    break;
                case State.Opening:
                    if (level.ticks % 2 == 0)
                    {
                        float factor = 2 + Tween.ByFunction(5, 0, this.openFactor, Tween.EaseOutSine);
                        self.offsetX = (int)( factor - (factor * 2).Randomize() );
                        self.offsetY = (int)( factor - (factor * 2).Randomize() );
                    }

                    if (self.IsInsideView(level) && level.ticks % 5 == 0)
                    {
                        var pitchFactor = this.openFactor / 2;
                        AudioManager.PlaySoundPitched("HiddenDoorBaseOpening", "break", pitchFactor, 5.5f, true);
                    }

                    this.openFactor -= .01f;
                    this.UpdatePos();
                    // Opening has no end effect; only OnOpen runs, and then the collision is
                    // removed.
                    if (this.openFactor <= 0)
                    {
                        this.OnOpen();
                        this.currentState = State.Open;
                        level.col.RemoveCollisionArea(this.collisionArea);
                    }
                    break;
            }
        }

        protected virtual void OnOpen()
        {

        }
        protected virtual void OnClose()
        {
            
        }
    }
}
