/*
 * Sets up a spore plant from its string arguments: a vine obstacle turned by args[0] degrees, and
 * a spore enemy driven by SporeMovement, which is handed this plant. An uppercut or downcut within
 * 32 pixels knocks the plant into its disabled animation; 300 updates later it plays a regrow
 * animation and returns to idle. A spore reset asked for while the plant is not idle is held until
 * regrowth ends.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class SporePlantMovement : SpriteAnimator
    {
        /// <summary>
        /// The plant's own animator: 0 is idle, 1 disabled, 2 regrowing, as Update and Disable use
        /// them.
        /// </summary>
        TextureSpriteAnimator anims;

        private TextureSprite spore;
        private SporeMovement sporeMovement;

        public VineMovement vineMovement;

        /// <summary>
        /// Parsed from args[1]; -1 starts the vine grown and the spore hidden.
        /// </summary>
        int spawnDelay;
        /// <summary>
        /// Updates left before a disabled plant starts regrowing.
        /// </summary>
        int growTimer = 0;

        /// <summary>
        /// Set when resetSpore is called while the plant is not idle; cleared and acted on when
        /// regrowth ends.
        /// </summary>
        bool resetWhenGrown;

        public SporePlantMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, Sprite hero, SpriteList layer, string[] args,
            SortedList<string, Sprite> obstacleList, SortedList<string, Sprite> npcList, TextureSprite self, SortedList<string, Sprite> enemyList)
            : base(spriteHandler)
        {
            active = true;
            this.anims = anims;
            this.self = self;

            // Int32.Parse throws on a missing or non-numeric entry, so args needs at least two
            // integer entries.
            spawnDelay = Int32.Parse(args[1]);

            TextureSprite vine = new TextureSprite(@"levels\dungeon2\growingvine_32x81", 32, 81);
            vine.setOriginBottom();
            vine.SpriteRenderer.loadTexture();

            int angle = Int32.Parse(args[0]);
            vine.angle = MathHelper.ToRadians(angle);
            // Only the four right angles get a collision box: a 16 by 70 strip that reaches from
            // the bottom origin upward at 0, right at 90, down at 180 and left at 270.
            switch (angle)
            {
                case 0:
                    vine.collisionDefinition = new Rectangle(-8, -70, 16, 70);
                    break;
                case 90:
                    vine.collisionDefinition = new Rectangle(0, -8, 70, 16);
                    break;
                case 180:
                    vine.collisionDefinition = new Rectangle(-8, 0, 16, 70);
                    break;
                case 270:
                    vine.collisionDefinition = new Rectangle(-70, -8, 70, 16);
                    break;
            }
            vine.ObstacleCollisionList = new Rectangle[1];
            // The collision box doubles as the vine's single obstacle rectangle.
            vine.ObstacleCollisionList[0] = vine.collisionDefinition;

            TextureSpriteAnimator vineSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 2);
            vineSpriteAnimator.active = true;
            vineSpriteAnimator.setAnimationDetails(0, 1, 0, 0, 0f);
            vineSpriteAnimator.setAnimationDetails(1, 12, 0, 0, 0.12f);

            vine.SpriteAnimators.Add(vineSpriteAnimator);

            vineMovement = new VineMovement(spriteHandler, vineSpriteAnimator, vine);
            vine.SpriteAnimators.Add(vineMovement);

            
            MainGameFrame.vineList.Add(vineMovement);

            // IDs are built from the plant's ID, and SortedList.Add throws on a duplicate key, so
            // each plant needs its own spriteID.
            vine.spriteID = self.spriteID + "vine";
            obstacleList.Add(vine.spriteID, vine);
            vine.addListSubscription(obstacleList);

            layer.AddSprite(vine);

            spore = new TextureSprite(@"levels\dungeon2\sprSpore_29x28", 29, 28);
            spore.SpriteRenderer.loadTexture();
            spore.setOriginMiddle();
            #region Spore Animations
            TextureSpriteAnimator anim = MovementCreator.SporeAnimations(spriteHandler, spore);
            #endregion
            sporeMovement = new SporeMovement(spriteHandler, anim, hero, args, spore, layer, obstacleList, vineMovement, this);
            sporeMovement.posX = self.X;
            sporeMovement.posY = self.Y;
            sporeMovement.EnemyDamage = 50;
            spore.SpriteAnimators.Add(sporeMovement);
            spore.spriteID = self.spriteID + "spore";
            enemyList.Add(spore.spriteID, spore);
            spore.addListSubscription(enemyList);
            spore.X = self.X;
            spore.Y = self.Y;

            // The vine sits at the spore's final waypoint, which exists only once the
            // SporeMovement above is built.
            vine.X = (int)sporeMovement.finalWaypoint.X;
            vine.Y = (int)sporeMovement.finalWaypoint.Y;

            layer.AddSprite(spore);

            // With -1, the vine plays its growing animation and blocks at once; otherwise it stays
            // on its first frame with its obstacle off.
            if (spawnDelay == -1)
            {
                vineMovement.animations.setAnimation(1, true);

                vineMovement.self.ObstacleEnabled = true;
                spore.Visible = false;
            }
            else
            {
                vineMovement.animations.setAnimation(0, true);

                vineMovement.self.ObstacleEnabled = false;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The hero's position is within 32 pixels of the plant.
            if (Vector2.Distance(new Vector2(parent.X, parent.Y), new Vector2(MainGameFrame.heroSprite.X, MainGameFrame.heroSprite.Y)) < 32)
            {
                if (MainGameFrame.heroMovement.animator.CurrentAnimation == 25 || MainGameFrame.heroMovement.animator.CurrentAnimation == 26) // uppercut and downcut
                {
                    // A hit while already disabled doesn't restart the 300-update timer; a hit
                    // during regrowth disables the plant again.
                    if (anims.CurrentAnimation != 1)
                    {
                        Disable();
                    }
                }
            }

            if (growTimer > 0)
            {
                growTimer--;
                if (growTimer <= 0)
                {
                    anims.setAnimation(2, false);
                }
            }

            // When the regrow animation ends, the plant goes idle and runs any spore reset that
            // was held back.
            if (anims.CurrentAnimation == 2 && anims.AnimationFinished)
            {
                anims.setAnimation(0, false);
                if (resetWhenGrown)
                {
                    resetWhenGrown = false;
                    resetSpore();
                }
            }
        }

        /// <summary>
        /// If the plant is idle, moves the spore back to the plant and resets its movement;
        /// otherwise marks the reset to run when regrowth finishes.
        /// </summary>
        public void resetSpore()
        {
            if (anims.CurrentAnimation == 0)
            {
                sporeMovement.self.X = self.X;
                sporeMovement.self.Y = self.Y;
                sporeMovement.reset();
            }
            else
            {
                resetWhenGrown = true;
            }
        }

        /// <summary>
        /// Plays the punch sound, shows the disabled animation and schedules regrowth in 300
        /// updates.
        /// </summary>
        public void Disable()
        {
            AudioManager.playSound("punch");

            anims.setAnimation(1, false);
            growTimer = 300;
        }
    }
}
