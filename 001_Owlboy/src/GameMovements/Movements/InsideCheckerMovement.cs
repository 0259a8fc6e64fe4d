/*
 * Starts a level event the first time the NPC or enemy named spriteName overlaps a fixed
 * rectangle, first setting a flag with the event's name to 1. The sprite is looked up in
 * LoadAdditionalContent. After firing, the checker deactivates itself, so it triggers at most
 * once.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class InsideCheckerMovement : SpriteAnimator
    {
        private Rectangle checkRectangle;
        private TextureSprite spriteToCheck;
        private string eventName;
        private string spriteName;

        public InsideCheckerMovement(SpriteHandler spriteHandler, TextureSprite self, string spriteName, string eventName, Rectangle insideRect)
            : base(spriteHandler, self) {
            this.active = true;
            this.movementType = "InsideCheckerMovement";
            this.checkRectangle = insideRect;
            this.spriteName = spriteName;
            this.eventName = eventName;
            // eventName also serves as the flag key that Update sets.
            this._spriteHandler.AddCustomEvent(this.eventName);
        }

        public override void LoadAdditionalContent() {
            SetSpriteToCheck(this.spriteName);
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active) {
                if (this.spriteToCheck != null && spriteToCheck.collisionRect.Intersects(this.checkRectangle)) {
                    // A missing flag is added to the current player's gameFlags with value 1; an
                    // existing one is set to 1.
                    if (level.Flags.ContainsKey(this.eventName) == false) {
                        this.level.CurrentPlayerInfo.gameFlags.Add(this.eventName, 1);
                    }
                    else if (level.Flags[this.eventName] != 1) {
                        level.Flags[this.eventName] = 1;
                    }
                    level.availableEvents[this.eventName].AddNextEvent(null, null);
                    this.active = false;
                }
            }
        }

        /// <summary>
        /// npcList takes precedence over enemyList. If neither list has the name, spriteToCheck is
        /// left unchanged (null on first load), and a sprite that is not a TextureSprite yields
        /// null; in both cases Update does nothing.
        /// </summary>
        public void SetSpriteToCheck(string sprId) {
            if (level.npcList.ContainsKey(sprId)) {
                spriteToCheck = level.npcList[sprId] as TextureSprite;
            }
            else if (level.enemyList.ContainsKey(sprId)) {
                spriteToCheck = level.enemyList[sprId] as TextureSprite;
            }
        }
    }
}
