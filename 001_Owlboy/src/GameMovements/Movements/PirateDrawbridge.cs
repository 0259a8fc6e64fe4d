/*
 * Drives a drawbridge sprite from the positions of named chopper sprites. The argument constructor
 * can take an "event-" prefixed first argument as the open event and treats the remaining
 * arguments as chopper names. LoadAdditionalContent resolves those names from the level's NPC
 * list. Each Update opens or closes the bridge depending on whether any chopper lies fully inside
 * the inside rectangle. It then adds or removes the tile collisions for the blocking rectangle as
 * the close and open animations begin.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Drawbridge that closes while a chopper is inside its area and opens otherwise.
    /// Opening can start a level event through LevelCreator.
    /// </summary>
    public class PirateDrawbridge: SpriteAnimator
    {
        private string[] chopperStrings;
        private TextureSprite[] choppers;
        public bool open = false;
        private Rectangle colRect;
        private Rectangle insideRect;
        private Option<string> openEvent;

        public PirateDrawbridge(Level level, TextureSprite self) : base(level, self)
        {
             chopperStrings = new string[0];
             // The sprite needs at least two defined rectangles: the first is the blocking area,
             // and the second is the area that decides whether choppers are inside.
             colRect = self.definedRectangles[0];
             insideRect = self.definedRectangles[1];
             self.CreateAnimations(level, 6, true);
             self.DefineAnimation(1, -1, 0, 0.12f, -1, "idleClosed");
             self.DefineAnimation(4, 0, 0, 0.12f, 2, "jitterBeforeOpen");
             self.DefineAnimation(6, 0, 0, 0.12f, 3, "open");
             self.DefineAnimation(1, -1, 0, 0.12f, -1, "idleOpen");
             self.DefineAnimation(4, 0, 0, 0.12f, 5, "jitterBeforeClose");
             self.DefineAnimation(5, 0, 0, 0.12f, 0, "close");
             // The bridge starts closed, so its blocking tiles are added right away, and open
             // starts false to match.
             AddCollisions();
        }

        public PirateDrawbridge(Level level, TextureSprite self, string[] args) : this(level, self) 
        {
            // The event is read only when a chopper name follows it. The first argument is skipped
            // as a chopper name either way, event or not.
            if (args.Length > 1 && args[0].StartsWith("event-"))
            {
                // An argument such as "event-drawbridge" yields the event name "drawbridge". That
                // name is registered with the level at once so Open can start it later.
                openEvent = args[0].Replace("event-", "");
                openEvent.Try
                (
                    str =>
                    {
                         LevelCreator.AddEvent(level, str);
                    }
                );
            }

            chopperStrings = args.Skip(1).ToArray();
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            choppers = new TextureSprite[chopperStrings.Length];
            for (var i = 0; i < chopperStrings.Length; i++)
            {
                var name = chopperStrings[i];
                // Each name is looked up in the level's NPC list and its sprite is cast to
                // TextureSprite.
                choppers[i] = (TextureSprite)level.npcList[name];
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!active) return;

            //Set the closing/opening based on the Choppers inside the area
            var someChopperInside = false;
            // Rectangle.Contains with a rectangle is true only when the chopper's collision
            // rectangle lies wholly inside. With no choppers the bridge opens on the first update.
            foreach (var chopper in choppers)
                someChopperInside |= insideRect.Contains(chopper.collisionRect);

            if(!someChopperInside)
            {
                // Open and Close are called only when the state changes, so their animations and
                // events start once per change.
                if(!open)
                    Open();
            }
            else
            {
                if(open)
                    Close();
            }

            // Handle doorway behaviour
            if (self.Animator.CurrentAnimation == 5 && self.Animator.LastAnimation != 5)
            {
                // Index 5 is the sixth animation defined, "close". Comparing against LastAnimation
                // means collisions are added only on the update where that animation begins.
                AddCollisions();
            }
            if (self.Animator.CurrentAnimation == 2 && self.Animator.LastAnimation != 2)
            {
                // Index 2 is "open". Tiles are removed as it begins, so the passage clears with
                // the opening itself and not during the jitter before it.
                RemoveCollisions();
            }
        }

        public void Open()
        {
            // The opening animation plays directly when no event is set. Otherwise the jitter is
            // not started here.
            if(!openEvent.HasValue)
            {
                    open = true;
                    self.Animator.PlayAnimation("jitterBeforeOpen");
            } else 
            {
                // open is set before the event starts, so the next Update does not call Open again
                // while the event runs.
                open = true;
                openEvent.Try
                (
                    val =>
                    {
                        LevelCreator.StartEvent(level, val, self);
                        return;
                    }
                );
            }
        }

        /// <summary>
        /// choppers is filled by LoadAdditionalContent, which has to run before this.
        /// </summary>
        public void StartChoppers()
        {
            foreach (var chopper in choppers)
            {
                chopper.Active = true;
            }
        }

        public bool IsClosing()
        {
            return self.Animator.AnimationPlaying == "jitterBeforeClose";
        }

        public void Close()
        {
            open = false;
            self.Animator.PlayAnimation("jitterBeforeClose");
        }

        void AddCollisions()
        {
            // Pixel coordinates are divided by 16, truncating, to give tile indices. A colRect at
            // (64, 32) sized 48 by 16 gives x from 4 to 7 and y from 2 to 3.
            var x = colRect.X / 16;
            var y = colRect.Y / 16;
            var x2 = colRect.Right / 16;
            var y2 = colRect.Bottom / 16;
            level.AddCollision(x, y, x2, y2);

        }

        void RemoveCollisions()
        {
            // Uses the same tile conversion as AddCollisions, so the removed area matches the
            // added one.
            var x = colRect.X / 16;
            var y = colRect.Y / 16;
            var x2 = colRect.Right / 16;
            var y2 = colRect.Bottom / 16;
            level.RemoveCollision(x, y, x2, y2);
        }
    }
}
