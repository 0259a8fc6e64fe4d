/*
 * Drives a pirate enemy through a cutscene set by game flags. It jumps once pirateintro_piratejump
 * is set; once pick_up_pirate2 is set, a gawk sprite made by the constructor flies down to it and
 * carries it upward until both are hidden. Movement comes from the shared Gravity object, which
 * this class pushes by setting force, and the pirate's animation follows the gravity state. The
 * gawk is owned here: it is added hidden to the given layer and driven only from this Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy
{
    public class PirateMovement : BaseEnemyMovement
    {
        float gawkFlySpeed = 3.0f;
        float gawkPositionY = 1300;

        Gravity gravity;
        public TextureSpriteAnimator animations;

        bool jumpInsideCannon = false;
        bool gawkPickedUp = false;

        TextureSprite gawk;
        TextureSpriteAnimator gawkAnims;

        bool getAway = false;

        public PirateMovement(SpriteHandler spriteHandler, Gravity g, TextureSpriteAnimator anims, Sprite target, SpriteList spriteLayer) : base(spriteHandler)
        {
            active = true;

            gravity = g;
            animations = anims;

            health = 300;
            enemyDamage = 20;
            heroCollisionSoundEffect = "strike2";
            AlwaysPush = false;

            InvulnerableToPunch = true;
            animations.setAnimation(5, false);

            // The gawk starts hidden at a fixed spot, and gawkPositionY mirrors its Y as a float.
            gawk = new TextureSprite("levels//level2//sprpirategawk79x68", 79, 68);
            gawk.origin = new Vector2(40, 34);
            gawk.X = 8735;
            gawk.Y = 1300;
            gawk.Visible = false;
            spriteLayer.AddSprite(gawk);

            gawkAnims = new TextureSpriteAnimator(spriteHandler, 2);
            gawkAnims.setAnimationDetails(0, 6, -1, 0, 0.15f);
            gawkAnims.setAnimationDetails(1, 1, -1, 0, 0.1f);
            gawkAnims.active = true;
            gawkAnims.Loop = true;
            gawk.SpriteAnimators.Add(gawkAnims);
        }

        /// <summary>
        /// Empty override without a base call: bullets have no effect on this enemy.
        /// </summary>
        public override void bulletDamage(GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectille, GameMovements.BulletMovements.LightweightBullet newBullet = null)
        {
        }

        public override void Update(Sprite parent)
        {
            TextureSprite texParent = parent as TextureSprite;
            if (texParent != null && active)
            {
                // Nothing runs until DelaySeconds have passed since StartSeconds on the sprite
                // handler's clock.
                double elapsedSeconds = _spriteHandler.CurrentElapsedTime - StartSeconds;
                if (elapsedSeconds >= DelaySeconds)
                {
                    // getAway latches, so the gawk is shown and IgnoreTop is set only on the first
                    // update that sees the flag.
                    if (!getAway && MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("pick_up_pirate2"))
                    {
                        gawk.Visible = true;
                        getAway = true;
                        gravity.IgnoreTop = true;
                    }
                    if (!jumpInsideCannon)
                    {
                        if (animations.CurrentAnimation != 0 && MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("pirateintro_piratejump"))
                        {
                            animations.setAnimation(0, true);
                        }
                        // A negative force pushes the pirate upward; the jump fires on frame 3 of
                        // animation 0, and jumpInsideCannon keeps it from firing again.
                        if (animations.CurrentAnimation == 0 && animations.CurrentFrame == 3)
                        {
                            gravity.force = -9;
                            jumpInsideCannon = true;
                        }
                    }
                    if (!gawkPickedUp)
                    {
                        // collision[DOWN] is read here as "on ground"; falling while airborne shows
                        // animation 1, and animation 2 is followed by 3 once that no longer holds.
                        if (!gravity.collision[Gravity.DOWN] && gravity.force > 0)
                        {
                            animations.setAnimation(1, false);
                        }
                        else
                        {
                            if (animations.CurrentAnimation == 2)
                            {
                                animations.setAnimation(3, false);

                            }
                        }
                    }

                    if (getAway)
                    {
                        if (!gawkPickedUp)
                        {
                            gawk.X = texParent.X + 20;
                            gawk.flipped = SpriteEffects.FlipHorizontally;
                            gawkAnims.setAnimation(0, false);

                            // The speed starts at 3 and drops to 0 whenever the gawk shows frame
                            // 0, then grows by 0.3 per update up to about 2.1, so the descent
                            // pauses once per loop of the animation.
                            if (gawkFlySpeed < 2.0)
                            {
                                gawkFlySpeed += 0.3f;
                            }
                            if (gawkAnims.CurrentFrame == 0)
                            {
                                gawkFlySpeed = 0;
                            }
                            gawkPositionY += gawkFlySpeed;
                            gawk.Y = (int)gawkPositionY;
                            // Pickup happens once the gawk reaches 90 units above the pirate.
                            if (gawk.Y >= texParent.Y - 90)
                            {
                                gawkPickedUp = true;
                                animations.setAnimation(1, false);

                            }
                        }
                        else
                        {
                            if (gawkAnims.CurrentAnimation != 0)
                            {
                                gawkAnims.setAnimation(0, false);
                            }

                            // While the gawk shows frame 0, the pirate gets an upward force of -3
                            // with PullDelay -0.2, so it rises in steps.
                            if (gawkAnims.CurrentAnimation == 0 && gawkAnims.CurrentFrame == 0)
                            {
                                gravity.force = -3f;
                                gravity.PullDelay = -0.2f;
                            }
                            // The gawk is pinned 90 units above the pirate, so it follows the rise
                            // driven by gravity.
                            gawk.Y = texParent.Y - 90;
                            // Above Y 1150 the sequence ends: the pirate is hidden and
                            // deactivated, and the gawk is deactivated.
                            if (texParent.Y < 1150)
                            {
                                texParent.Visible = false;
                                texParent.Active = false;
                                gawk.Active = false;
                            }

                        }
                    }

                }

            }
        }
    }
}
