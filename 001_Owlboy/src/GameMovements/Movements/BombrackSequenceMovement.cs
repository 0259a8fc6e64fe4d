/*
 * Bomb rack active while the hero is inside its first defined rectangle. It spawns a run of bombs
 * three frames apart, then pauses for the sequence delay. Each bomb is a new sprite starting 64
 * pixels beside the rack and driven by a BombOnRackTweened toward a slot 48 pixels further out per
 * bomb. Each bomb is added to the enemy and interactive lists. The first bomb of each run is
 * tracked, so a falling sound plays on the frame its vertical speed first reaches 1. Optional
 * arguments set the first delay, the pause and the bombs per run.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements {
    public class BombrackSequenceMovement : SpriteAnimator {
        public BombrackSequenceMovement(Level level, TextureSprite self) : base(level, self) {
            sequenceDelay = 70;
            // Updating offscreen keeps the timers running. Defined rectangles are required because
            // Update reads definedRectangles[0].
            self.UpdateOffscreen = true;
            if (self.definedRectangles == null) {
                throw new ArgumentException("Add defined rect for " + self.spriteID);
            }
        }

        public BombrackSequenceMovement(Level level, TextureSprite self, Arguments args) : this(level, self) {
            if (args.Count > 0) {
                bombTimer = GamedevUtility.Parse.AsInt(args[0]);
            }
            if (args.Count > 1) {
                sequenceDelay = GamedevUtility.Parse.AsInt(args[1]);
            }
            if (args.Count > 2) {
                // maxBomb defaults to 0. Then currentBomb >= maxBomb holds after every spawn, so
                // each single bomb is followed by the full sequence delay.
                maxBomb = GamedevUtility.Parse.AsInt(args[2]);
            }
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent) {
            if (active && level.hero.collisionRect.Intersects(self.definedRectangles[0])) {
                if(firstBomb != null){
                    if (firstBomb.VelocityY >= 1f && oldBombVelocityY < 1f){
                        AudioManager.PlaySound("bombRackSequenceDrop", "bombFalling");
                    }
                    oldBombVelocityY = firstBomb.VelocityY;
                }
                
                if (bombTimer > 0) {
                    bombTimer--;
                }
                else {
                    if (level.cam.IsInCurrentView(self.collisionRect)) {
                        AudioManager.PlaySound("bombRackSequenceSpawn", "sndCurtain");
                    }
                    // Slot example: bombs 0, 1 and 2 aim at 32, 80 and 128 pixels to the left of
                    // the rack's X. Flipped racks mirror both the start and the target.
                    int bombOffsetX = -(32 + 48 * currentBomb);
                    bombTimer = 3;
                    TextureSprite sprite = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\spr_bomb_58x35_strip2", 58, 35, self.X + 64, self.Y - 32, level.spriteLayer, true);
                    sprite.setOriginMiddle();
                    sprite.zOrder = -10000000;
                    int targetX = self.X + bombOffsetX;
                    if (self.IsFlipped) {
                        targetX = self.X - bombOffsetX;
                        sprite.flipped = SpriteEffects.FlipHorizontally;
                        sprite.X = self.X - 64;
                    }

                    var movement = new BombOnRackTweened(level, sprite, new Vector2(targetX, self.Y), null);
                    sprite.AddAnimator(movement);
                    sprite.spriteID = "bombOnRack" + GameInfo.UniqueSpriteId;

                    if(currentBomb == 0){
                        firstBomb = movement;
                    }

                    level.AddToEnemyList(sprite);
                    level.interactiveObjectList.Add(movement);

                    currentBomb++;
                    if (currentBomb >= maxBomb) {
                        currentBomb = 0;
                        // After the last bomb of a run, the three-frame gap is replaced by
                        // sequenceDelay, which is 70 unless argument 1 sets it.
                        bombTimer = sequenceDelay;
                    }
                }
            }
            base.Update(parent);
        }

        int currentBomb;
        int maxBomb;
        /// <summary>
        /// Frames before the first run, unless argument 0 overrides it.
        /// </summary>
        int bombTimer = 180;
        int sequenceDelay;

        BombOnRackTweened firstBomb;
        /// <summary>
        /// The first bomb's vertical speed on the previous frame, used to detect the moment it
        /// starts to fall.
        /// </summary>
        float oldBombVelocityY;
    }
}
