/*
 * Slides a group of wall sprites as one. Each MoveableWall remembers its starting position and,
 * when content loads, registers with the manager named by its argument. After Open removes the
 * collisions under the manager's rectangles, Update steps a shared offset from (0,0) first along X
 * to targetX. It then pauses 45 frames and steps along Y to targetY, moving every wall by that
 * offset, and destroys the walls once both targets are reached. OpenInsta skips the sliding and
 * destroys the walls at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements {
    public class MoveableWallManager: SpriteAnimator {
        int x, y, origX, origY, targetX, targetY;
        int moveDelay;
        bool open, isOpened;

        List<MoveableWall> wallList;

        public MoveableWallManager(Level level, TextureSprite self, string[] args) : base(level, self) {
            targetX = args[0].AsInt();
            targetY = args[1].AsInt();
            wallList = new List<MoveableWall>();
        }

        public void AddWall(MoveableWall wall) {
            wallList.Add(wall);
        }

        public override void Update(Sprite parent) {
            // Nothing moves until Open or OpenInsta sets open, and isOpened stops all movement
            // once the walls are gone.
            if (isOpened || !open) {
                base.Update(parent);
                return;
            };

            if (x != targetX) {
                x = x.StepTowards(1, targetX);
                MoveTiles();
                if (level.ticks % 5 == 0) AudioManager.PlaySound("HiddenWallMoveableHorizontalMoving", "break");
                if (x == targetX) {
                    AudioManager.PlaySound("HiddenWallMoveableHorizontalReachedTarget", "sndRockSmash4");
                    // This pause is counted down in the Y branch, so the vertical slide starts 45
                    // frames after the horizontal one ends.
                    moveDelay = 45;
                    level.cam.SetWildShake(6, 0.3f, 3);
                }
            }
            else if (y != targetY) {
                if (moveDelay > 0) {
                    moveDelay--;
                    base.Update(parent);
                    return;
                }

                y = y.StepTowards(1, targetY);

                MoveTiles();

                if (level.ticks % 5 == 0) AudioManager.PlaySound("HiddenWallMoveableHorizontalMoving", "break");

                if (y == targetY) {
                    isOpened = true;
                    AudioManager.PlaySound("HiddenWallMoveableHorizontalReachedTarget", "sndScrewInPlace");
                    level.cam.SetWildShake(6, 0.3f, 3);
                    foreach (MoveableWall wall in wallList)
                        wall.self.destroy();
                }
            }
            base.Update(parent);

        }

        public void Open() {
            open = true;
            foreach(Rectangle rect in self.definedRectangles)
                level.RemoveCollisions(rect);
        }

        public void OpenInsta() {
            open = true;
            isOpened = true;
            foreach(Rectangle rect in self.definedRectangles)
                level.RemoveCollisions(rect);
            foreach (MoveableWall wall in wallList)
                wall.self.destroy();
        }

        private void MoveTiles() {
            var dest = new Vector2(x, y);
            var shakeVector = Vector2.Zero;
            // On every third tick the offset gets a small random jolt on both axes. On other ticks
            // the walls sit exactly at the offset.
            if ((level.ticks % 3) == 0) {
                shakeVector = new Vector2(3 - Utility.Randomize(6), 3 - Utility.Randomize(6));
            }
            foreach (MoveableWall wall in wallList)
                wall.Move(dest + shakeVector);
        }
    }

    public class MoveableWall : SpriteAnimator {
        string managerId;
        Vector2 origPos;

        public MoveableWall(Level level, TextureSprite self, Arguments args) : base(level, self) {
            // The start position is the base for every Move, so Move with (5,0) places the wall 5
            // px right of where it began.
            origPos = self.Pos;
            managerId = args[0];
        }

        public override void LoadAdditionalContent() {
            // Runs at content load, so the manager sprite must already be in npcList by then.
            var manager = level.npcList[managerId].MustGetAnimator<MoveableWallManager>();
            manager.AddWall(this);
            base.LoadAdditionalContent();
        }

        public void Move(Vector2 pos) {
            self.SetPosition(origPos + pos);
        }
    }
}
