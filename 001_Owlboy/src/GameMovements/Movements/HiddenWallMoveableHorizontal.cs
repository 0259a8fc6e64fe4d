/*
 * Slides a set of backdrop tiles aside to reveal a hidden passage. The constructor records the
 * starting position of each tile numbered minId to maxId. Open removes the wall's collision and
 * starts the move. Update first steps the horizontal offset one pixel per tick to targetX, pauses
 * 45 ticks, then steps the vertical offset to targetY. It then hides the tiles and marks the wall
 * opened. OpenInsta skips the animation and goes straight to the hidden, passable state.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using SpriteHandler = Owlboy.SpriteHandler;

namespace Owlboy.GameMovements.Movements
{
    public class HiddenWallMoveableHorizontal: SpriteAnimator
    {
        /// <summary>
        /// x and y are offsets from each tile's recorded start, beginning at 0, so targetX and
        /// targetY are relative distances rather than level coordinates.
        /// </summary>
        int x, y, origX, origY, targetX, targetY;
        int moveDelay;
        bool open, isOpened;
        string layer, backdropId;
        int minId, maxId;
        Dictionary<string, Vector2> backdropPosList;

        public HiddenWallMoveableHorizontal(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            targetX = args[0].AsInt();
            targetY = args[1].AsInt();
            layer = args[2];
            backdropId = args[3];
            minId = args[4].AsInt();
            maxId = args[5].AsInt();

            backdropPosList = new Dictionary<string, Vector2>();
            // Tiles are keyed by layer, id and number; each number in the range is distinct, so
            // the keys never collide.
            for (int j = minId; j <= maxId; j++)
            {
                BackdropTile backdrop = level.GetBackdrop(layer, backdropId + j);
                Vector2 position = new Vector2(backdrop.destRect.X, backdrop.destRect.Y);
                string fullID = layer + backdropId + j;
                backdropPosList.Add(fullID, position);
            }
        }

        public override void Update(Sprite parent)
        {
            if (!isOpened && open) //until it is moved up or down to the target
            {
                // With a targetX of 0 this phase is skipped, and since moveDelay is still 0 the
                // vertical move starts straight away.
                if (x != targetX)
                {
                    x = x.StepTowards(1, targetX);
                    MoveTiles();
                    // A scraping sound plays on every fifth tick of movement.
                    if (level.ticks % 5 == 0)
                    {
                        AudioManager.PlaySound("HiddenWallMoveableHorizontalMoving", "break");
                    }
                    if (x == targetX)
                    {
                        AudioManager.PlaySound("HiddenWallMoveableHorizontalReachedTarget", "sndRockSmash4");
                        moveDelay = 45;
                        level.cam.SetWildShake(6, 0.3f, 3);
                    }
                }
                else
                {
                    if (y != targetY)
                    {
                        if (moveDelay > 0)
                        {
                            moveDelay--;
                        }
                        else
                        {
                            y = y.StepTowards(1, targetY);
                            MoveTiles();
                            if (level.ticks % 5 == 0)
                            {
                                AudioManager.PlaySound("HiddenWallMoveableHorizontalMoving", "break");
                            }
                            if (y == targetY)
                            {
                                // Once the vertical target is reached the whole sequence is over,
                                // so the guard at the top stops every further step.
                                isOpened = true;
                                AudioManager.PlaySound("HiddenWallMoveableHorizontalReachedTarget", "sndScrewInPlace");
                                level.cam.SetWildShake(6, 0.3f, 3);
                                for (int i = minId; i <= maxId; i++)
                                {
                                    level.HideBackdrop(layer, backdropId + i);
                                }
                            }
                        }
                    }
                }
            }

            base.Update(parent);
        }

        public void Open()
        {
            open = true;
            // Collision goes away on Open, before any tile moves, so the passage is walkable at
            // once.
            foreach (Rectangle rect in self.definedRectangles)
            {
                level.RemoveCollisions(rect);
            }
        }

        public void OpenInsta()
        {
            open = true;
            isOpened = true;
            foreach (Rectangle rect in self.definedRectangles)
            {
                level.RemoveCollisions(rect);
            }
            for (int i = minId; i <= maxId; i++)
            {
                level.HideBackdrop(layer, backdropId + i);
            }
        }

        void MoveTiles() //all the operations that make/move the backdrop
        {
            Vector2 offset = new Vector2(x, y);
            Vector2 shake = Vector2.Zero;

            // On every third tick a random jitter is added to both axes. It lasts only that tick,
            // because the position is rebuilt from the stored start on each call.
            if (level.ticks % 3 == 0)
            {
                shake = new Vector2(3 - 6.Randomize(), 3 - 6.Randomize());
            }

            for (int j = minId; j <= maxId; j++)
            {
                string fullID = layer + backdropId + j;
                Vector2 newPos = backdropPosList[fullID] + offset + shake;
                level.SetBackdropPos(layer, (backdropId + j), newPos);
            }
        }
    }
}
