/*
 * Runs a door whose open state is saved in the player's gameFlags under the sprite id: 1 means
 * open and 0 closed. Its blocking comes from ObstacleCollisionList[0], which is emptied while open
 * and restored on close. The constructor creates the flag from the open argument if it is missing.
 * An existing flag of 1, or open being true, starts the door open on animation 3 at frame 4.
 * Update opens the door once openFactor reaches 1 and closes it if the factor falls below 1 while
 * open.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DoorMovement : SpriteAnimator
    {
        private TextureSpriteAnimator anims;
        private Rectangle originalRect;
        private bool opened;
        private float openFactor;

        public DoorMovement(SpriteHandler sprites,TextureSpriteAnimator anims, Sprite thisSprite, bool open)
            : base(sprites.level, thisSprite as TextureSprite)
        {
            this.anims = anims;
            this.active = true;
            // The rectangle is saved before any open path empties the slot, so Close can put it
            // back.
            this.originalRect = thisSprite.ObstacleCollisionList[0];
            thisSprite.SendToFront = true;
            if (!level.CurrentPlayerInfo.gameFlags.ContainsKey(thisSprite.spriteID))
            {
                if (!open)
                {
                    level.CurrentPlayerInfo.gameFlags.Add(thisSprite.spriteID, 0);
                }
                else
                {
                    level.CurrentPlayerInfo.gameFlags.Add(thisSprite.spriteID, 1);
                    anims.setAnimation(3);
                    anims.CurrentFrame = 4;
                    self.ObstacleCollisionList[0] = Rectangle.Empty;
                    openFactor = 1;
                    opened = true;
                    level.CurrentPlayerInfo.gameFlags[self.spriteID] = 1;
                }
            }
            else
            {
                // A saved flag of 1 or an open argument wins; otherwise the door keeps its
                // collision and stays closed.
                if (level.CurrentPlayerInfo.gameFlags[thisSprite.spriteID] == 1 || open)
                {
                    anims.setAnimation(3);
                    anims.CurrentFrame = 4;
                    self.ObstacleCollisionList[0] = Rectangle.Empty;
                    openFactor = 1;
                    opened = true;
                    level.CurrentPlayerInfo.gameFlags[self.spriteID] = 1;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // openFactor has no bounds. Open resets it to 1 and Close to 0, so falling from 1
                // to 0.7 closes the door completely.
                if (openFactor >= 1)
                {
                    if (!opened)
                        Open();
                }
                else if(opened)
                {
                    Close();
                }

                // Sounds and shakes need the camera to be near, but state changes do not.
                if (anims.animationJustFinished && level.cam.IsCloseWithinView(parent.X, parent.Y))
                {
                    // Only the end of the opening animation plays the landing sound; the instant
                    // open set in the constructor skips it.
                    if(anims.CurrentAnimation == 3 && anims.PreviousAnimation == 2)
                    {
                        AudioManager.PlaySound("DoorOpened", "sndBoulderLand");
                        level.cam.SetShakeAmount(4, 0.5f);
                    }
                    if (anims.CurrentAnimation == 4)
                    {
                        AudioManager.PlaySound("DoorClosed", "sndBoulderLand");
                        opened = false;
                        level.cam.SetShakeAmount(4, 0.5f);
                    }
                }
            }
        }

        public void AddOpenFactor(float value)
        {
            openFactor += value;

        }
        public void RemoveOpenFactor(float value)
        {
            openFactor -= value;
        }
        public void Open()
        {
            AudioManager.PlaySound("DoorOpen", "sndDoorOpen");
            openFactor = 1;
            opened = true;
            anims.setAnimation(1, true, 0);
            self.ObstacleCollisionList[0] = Rectangle.Empty;
            // Writing the flag here lets the door start open the next time it is built.
            level.CurrentPlayerInfo.gameFlags[self.spriteID] = 1;
        }

        public void Close()
        {
            openFactor = 0;
            opened = false;
            anims.setAnimation(4, true, 0);
            // Closing restores the blocking rectangle saved at construction.
            self.ObstacleCollisionList[0] = originalRect;
            level.CurrentPlayerInfo.gameFlags[self.spriteID] = 0;
        }
    }
}
