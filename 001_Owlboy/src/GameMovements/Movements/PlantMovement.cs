/*
 * Runs a plant enemy that plays a scripted sequence once it touches water or is submerged. It
 * waits for the event queue to empty, queues its named event, and bounces by squashing and
 * stretching its drawn size. It then reveals nine plant-piece sprites one after another up a stem
 * and plays a rock-smash sound. The state field steps from 0 to 5 through Update, and counter
 * serves as a tick count or a piece index depending on the state. Hits from four bullet types also
 * squash and stretch the sprite, and every Update eases the drawn size toward targetRect.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.Movements
{
    public class PlantMovement : BaseEnemyMovement, ISubmergable, IInteractive
    {
        readonly TextureSprite[] plantPieces;
        readonly TextureSpriteAnimator[] plantPieceAnimators;
        readonly string wallNpc;
        readonly string eventName;
        readonly GameEventHandler gameEvents;
        readonly SortedList<string, Sprite> npcList;
        readonly BulletParticles wallParticles;
        readonly TextureSpriteAnimator animations;

        /// <summary>
        /// 0 idle, 1 waiting to queue the event, 2 bouncing, 3 revealing pieces, 4 waiting to
        /// smash, 5 finished.
        /// </summary>
        int state;
        int counter;
        /// <summary>
        /// originalRect is the destination rectangle at construction. targetRect is the size Update
        /// eases toward, by at most 2 pixels of width and height per update.
        /// </summary>
        Microsoft.Xna.Framework.Rectangle originalRect;
        Microsoft.Xna.Framework.Rectangle targetRect;

        public PlantMovement(SpriteHandler sprites,
            SpriteList currentLayer,
            string wallNpc,
            string eventName,
            GameEventHandler gameEvents,
            Sprite parent,
            SortedList<string, Sprite> npcList,
            BulletParticles wallParticles,
            TextureSpriteAnimator anims)
            : base(sprites, parent as TextureSprite)
        {
            // Builds nine hidden, vertically flipped pieces, each with two animations, and adds
            // them to the current layer. They appear only as the sequence reveals them or when
            // SetFinished shows them all.
            plantPieces = new TextureSprite[9];
            plantPieceAnimators = new TextureSpriteAnimator[plantPieces.Length];

            // Set up the plant pieces
            for (int i = 0; i < plantPieces.Length; ++i)
            {
                plantPieces[i] = new TextureSprite(sprites, @"levels\level2\plant-particles", 30, 60);
                plantPieces[i].collisionDefinition = new Microsoft.Xna.Framework.Rectangle(-15, -30, 30, 60);
                plantPieces[i].setOriginMiddle();
                plantPieces[i].Visible = false;
                plantPieces[i].flipped = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipVertically;
                plantPieceAnimators[i] = new TextureSpriteAnimator(sprites, 2);
                plantPieceAnimators[i].setAnimationDetails(0, 3, 0, 2, 0.15f, -1);
                plantPieceAnimators[i].setAnimationDetails(1, 3, 0, 2, 0.15f, -1);
                plantPieceAnimators[i].setAnimation(1, false);
                plantPieceAnimators[i].active = true;
                plantPieces[i].AddAnimator(plantPieceAnimators[i]);
                currentLayer.AddSprite(plantPieces[i]);
            }

            // The collision rectangle is read before the collision definition is replaced from the
            // first defined rectangle. The piece positions below are therefore based on the
            // sprite's earlier collision area.
            var colRect = self.collisionRect;

            // Inform the base movement
            self.SetCollisionDefinition(self.definedRectangles[0].WithOffset(-self.Pos));

            this.animations = anims;

            // Set up the plant pieces position and angle
            var x = colRect.Right - 35;
            // Pieces 0 to 4 rise straight up in 25 px steps at a quarter turn. Pieces 5 and 6 step
            // 10 px left and 14 px up each at an eighth turn. Pieces 7 and 8 lie flat 42 px above
            // piece 4, at 40 and 62 px to its left.
            var y = colRect.Center.Y + 55;

            plantPieces[0].X = x; plantPieces[0].Y = y; plantPieces[0].angle = (float)Math.PI / 2;
            plantPieces[1].X = x; plantPieces[1].Y = y - 25; plantPieces[1].angle = (float)Math.PI / 2;
            plantPieces[2].X = x; plantPieces[2].Y = y - 50; plantPieces[2].angle = (float)Math.PI / 2;
            plantPieces[3].X = x; plantPieces[3].Y = y - 75; plantPieces[3].angle = (float)Math.PI / 2;
            plantPieces[4].X = x; plantPieces[4].Y = y - 100; plantPieces[4].angle = (float)Math.PI / 2;
            plantPieces[5].X = x - 10; plantPieces[5].Y = y - 100 - 14; plantPieces[5].angle = (float)Math.PI / 4;
            plantPieces[6].X = x - 20; plantPieces[6].Y = y - 100 - 14 - 14; plantPieces[6].angle = (float)Math.PI / 4;
            plantPieces[7].X = x - 40; plantPieces[7].Y = y - 100 - 14 - 14 - 14; plantPieces[7].angle = 0;
            plantPieces[8].X = x - 40 - 22; plantPieces[8].Y = y - 100 - 14 - 14 - 14; plantPieces[8].angle = 0;

            // Only the last piece uses animation 0; the others stay on animation 1.
            plantPieceAnimators[8].setAnimation(0, false);

            // The event name is registered here, and state 1 later queues it through
            // level.availableEvents.
            _spriteHandler.AddCustomEvent(eventName);

            this.eventName = eventName;
            this.wallNpc = wallNpc;
            this.state = 0;
            this.gameEvents = gameEvents;
            this.targetRect = parent.DestinationRect;
            this.originalRect = parent.DestinationRect;
            this.npcList = npcList;
            this.wallParticles = wallParticles;
            level.AddToInteractors(this);
            level.AddToEnemyList(self);
            counter = 0;
            active = true;
        }

        public void StartPlantSequence()
        {
            animations.setAnimation(1, false);
            // Only an idle plant starts the sequence, so repeated water contact does not restart
            // it, though the animation switch happens on every call.
            if (state == 0) state = 1;
        }

        public void SetFinished()
        {
            for (int i = 0; i < plantPieces.Length; ++i)
            {
                plantPieces[i].Visible = true;
            }
            // Jumps to state 5, skipping the event and the bounce, with every piece shown.
            state = 5;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile = false, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            // Only these four bullet types squash the plant: wide at once, tall after a delay of
            // 10, and back to the original after 20. Other bullet types get only the base damage
            // handling.
            switch (bullet.bulletType)
            {
                case BulletType.GeddyBullet:
                case BulletType.AlphonseShotgunBlast:
                case BulletType.HeroSpinAttack:
                case BulletType.TwigBullet:
                    SetTargetWide();
                    Delay(10, SetTargetTall);
                    Delay(20, SetOriginalTarget);
                    break;
                default:
                    break;
            }
        }

        private void SetTargetTall()
        {
            // Width and height move by 12 in opposite directions. A 40 by 60 sprite targets 28 by
            // 72 here and 52 by 48 in SetTargetWide.
            targetRect.Width = originalRect.Width - 12;
            targetRect.Height = originalRect.Height + 12;
        }

        private void SetTargetWide()
        {
            targetRect.Width = originalRect.Width + 12;
            targetRect.Height = originalRect.Height - 12;
        }

        private void SetOriginalTarget()
        {
            targetRect = originalRect;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                parent.zOrder = -5;
                switch (state)
                {
                    // The event is queued only when no other game event is running, so this state
                    // can wait several updates. Resetting targetRect stops a bullet squash from
                    // carrying into the bounce.
                    case 1: // Add event
                        if (gameEvents.isEmpty())
                        {
                            level.availableEvents[eventName].AddNextEvent(this, new EventFinishedArgs());
                            state = 2;
                            counter = 0;
                            targetRect = originalRect;
                        }
                        break;
                    case 2: // Start bouncing

                        // Counter ticks from 0: wide at 64, tall at 72, wide at 84, tall at 96,
                        // original at 108. With a 40 px width, growing 2 px per update reaches 52
                        // by tick 70, and shrinking to 28 from tick 72 ends at 84, just as wide is
                        // set again.
                        switch (counter)
                        {
                            case 64: // Make wide
                                SetTargetWide();
                                break;
                            case 64 + 8: // Make tall
                                SetTargetTall();
                                break;
                            case 64 + 20: // Make wide
                                SetTargetWide();
                                break;
                            case 64 + 32: // Make tall
                                SetTargetTall();
                                break;
                            case 64 + 44: // Set target back to original
                                SetOriginalTarget();
                                state = 3;
                                counter = 0;
                                // counter was just reset to 0, so piece 0 is restarted and shown
                                // first.
                                plantPieceAnimators[counter].setAnimation(plantPieceAnimators[counter].CurrentAnimation, true);
                                plantPieces[counter].Visible = true;
                                break;
                        }
                        // The increment is skipped on the tick that enters state 3, so counter
                        // stays at piece 0.
                        if (state < 3) counter++;
                        break;
                    case 3: // Destroy up stem
                        // Have forward progress in pieces
                        if (plantPieceAnimators[counter].CurrentFrame >= 1)
                        {
                            // The next piece is revealed once the current one reaches its second
                            // frame, so the pieces cascade up the stem while earlier ones are
                            // still animating.
                            counter++;
                            if (counter >= plantPieces.Length)
                            {
                                // After all nine pieces, counter becomes a tick count for state 4.
                                state = 4;
                                counter = 0;
                            }
                            else
                            {
                                plantPieceAnimators[counter].setAnimation(plantPieceAnimators[counter].CurrentAnimation, true);
                                plantPieces[counter].Visible = true;
                            }
                        }

                        break;
                    case 4: // Destroy the wall
                        counter++;
                        // The smash sound plays 20 updates after the last piece, and the sequence
                        // ends in state 5.
                        if (counter == 1 * 20)
                        {
                            AudioManager.PlaySound("PlantDestroyBrick", "sndRockSmash");
                            state = 5;
                        }
                        break;

                    default:
                        // Nada
                        break;
                }

                for (int i = 0; i < plantPieces.Length; ++i)
                {
                    // The zOrders are set again on every update: -5 for the plant and -20 for each
                    // piece.
                    plantPieces[i].zOrder = -20;
                }

                // Adjust the size of the BaseEnemy animation


                if (parent.DestinationRect.Width < targetRect.Width)
                    parent.SetDestinationRectWidth(Math.Min(targetRect.Width, parent.DestinationRect.Width + 2));
                else if (parent.DestinationRect.Width > targetRect.Width)
                    parent.SetDestinationRectWidth(Math.Max(targetRect.Width, parent.DestinationRect.Width - 2));

                // Like the width above, the height moves at most 2 px per update toward targetRect
                // and is clamped so it never overshoots. A 60 px height reaches a 72 px target in
                // 6 updates.
                if (parent.DestinationRect.Height < targetRect.Height)
                    parent.SetDestinationRectHeight(Math.Min(targetRect.Height, parent.DestinationRect.Height + 2));
                else if (parent.DestinationRect.Height > targetRect.Height)
                    parent.SetDestinationRectHeight(Math.Max(targetRect.Height, parent.DestinationRect.Height - 2));
            }
        }


        public bool IsSubmerged { get; set; }
        public bool Submerge()
        {
            StartPlantSequence();
            return true;
        }

        /// <summary>
        /// Emerging triggers nothing and reports false, while Submerge and TouchWater both start
        /// the sequence and report true.
        /// </summary>
        public bool Emerge()
        {
            return false;
        }

        public bool TouchWater()
        {
            StartPlantSequence();
            return true;
        }
    }
}
