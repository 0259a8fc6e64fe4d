/*
 * Runs the emotion wheel shown beside a speech bubble: each update it keeps the wheel on the hero,
 * grows and fans out its options, reads mouse, keyboard or stick input to pick happy, angry or
 * sad, and on a confirm press plays the matching hero animation and effect. The animator is
 * attached to the bubble sprite and does work only while its parent is a SpeechBubbleSprite and
 * the configured delay has passed. It shares state with the wheel's EmotionSelectRenderer, writing
 * its radius, angles, flip, aim angle and Selected index every update. Once an option is
 * confirmed, chosen stays true, the bubble and wheel are destroyed and onFinish is raised, so
 * later updates only refresh the flip.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements {
    public class EmotionSelectorMovement : SpriteAnimator {
        TextureSprite emotionSelector;
        /// <summary>
        /// The selector must use an EmotionSelectRenderer; the as-cast yields null otherwise, and
        /// every step of Update goes through this field.
        /// </summary>
        EmotionSelectRenderer emotionRenderer;

        Sprite hero;
        /// <summary>
        /// First TextureSpriteAnimator found on the hero; its setAnimation plays the chosen
        /// expression.
        /// </summary>
        TextureSpriteAnimator anims;

        public event EventFinishedHandler onFinish;

        /// <summary>
        /// Set once an option is confirmed; it stops all placement, input and selection work in
        /// later updates.
        /// </summary>
        bool chosen;

        SpeechBubbleFollowSprite speechBubbleMovement;
        /// <summary>
        /// Last stick direction in radians; -1 marks a stick that has not been moved yet, and the
        /// gamepad checks below exclude that value.
        /// </summary>
        float aimAngle;

        public EmotionSelectorMovement(SpriteHandler spriteHandler, TextureSprite emotionSelector, Sprite hero, SpeechBubbleFollowSprite speechBubbleMovement) : base(spriteHandler) {
            this.active = true;

            this.emotionSelector = emotionSelector;
            this.hero = hero;

            emotionRenderer = emotionSelector.SpriteRenderer as EmotionSelectRenderer;

            // Stops at the first animator that casts to TextureSpriteAnimator; if none does, anims
            // stays null.
            for (int i = 0; i < hero.SpriteAnimators.Count && anims == null; i++)
                anims = (hero.SpriteAnimators[i] as TextureSpriteAnimator);

            aimAngle = -1f;

            chosen = false;
            this.speechBubbleMovement = speechBubbleMovement;
        }

        public override void Update(Sprite parent) {
            if (parent is SpeechBubbleSprite && active) {
                SpeechBubbleSprite bubble = parent as SpeechBubbleSprite;
                // Seconds since this animator started, on the sprite handler's clock; nothing
                // happens until it reaches DelaySeconds.
                double changeTime = this._spriteHandler.CurrentElapsedTime - StartSeconds;

                if (changeTime >= DelaySeconds) {
                    // Follows the bubble's side every update, even after a choice has been made.
                    emotionRenderer.IsFlipped = speechBubbleMovement.IsUnderSprite;

                    if (!chosen) {
                        // Anchor the wheel at the horizontal centre of the hero's collision box,
                        // on its top edge.
                        emotionSelector.X = hero.collisionRect.X + hero.collisionRect.Width / 2;
                        emotionSelector.Y = hero.collisionRect.Y;

                        // Opening motion: the radius grows 4 per update until it reaches 48, then
                        // happy and angry fan out by 0.05 rad per update until happy passes 5π/6
                        // (about 2.62) and angry drops to π/6 (about 0.52) or below; the sad angle
                        // is not changed here.
                        if (emotionRenderer.Radius < 48) {
                            emotionRenderer.Radius += 4;
                        } else {
                            if (emotionRenderer.AngleHappy < 5 * Math.PI / 6)
                                emotionRenderer.AngleHappy += 0.05f;
                            if (emotionRenderer.AngleAngry > Math.PI / 6)
                                emotionRenderer.AngleAngry -= 0.05f;
                        }

                        Input state = Input.State;

                        // 0 means no option; 1 happy, 2 angry, 3 sad, the same values stored in
                        // Selected and used by the confirm switch.
                        int choice = 0;
                        // Half a turn when the wheel is flipped, so the hit boxes mirror with the
                        // drawn pictures.
                        float offsetAngle = emotionRenderer.IsFlipped ? (float)Math.PI : 0f;

                        Rectangle happyRect;
                        Rectangle angryRect;
                        Rectangle sadRect;

                        // Each hit box is a picture-sized rectangle centred on the point at Radius
                        // along the option's angle; with y growing downward, angles between 0 and
                        // π lie below the anchor, so happy at 5π/6 sits down-left and angry at π/6
                        // down-right. Example: Radius 48 at π/6 gives an offset of about (41.6,
                        // 24).
                        happyRect = new Rectangle(
                                (int)(emotionSelector.X + Math.Cos(emotionRenderer.AngleHappy) * emotionRenderer.Radius) -EmotionSelectRenderer.pictureWidth / 2,
                                (int)(emotionSelector.Y + Math.Sin(emotionRenderer.AngleHappy + offsetAngle) * emotionRenderer.Radius) - EmotionSelectRenderer.pictureHeight / 2,
                                EmotionSelectRenderer.pictureWidth, EmotionSelectRenderer.pictureHeight
                                );
                        angryRect = new Rectangle(
                                (int)(emotionSelector.X + Math.Cos(emotionRenderer.AngleAngry) * emotionRenderer.Radius) - EmotionSelectRenderer.pictureWidth / 2,
                                (int)(emotionSelector.Y + Math.Sin(emotionRenderer.AngleAngry + offsetAngle) * emotionRenderer.Radius) - EmotionSelectRenderer.pictureHeight / 2,
                                EmotionSelectRenderer.pictureWidth, EmotionSelectRenderer.pictureHeight
                                );
                        sadRect = new Rectangle(
                                (int)(emotionSelector.X + Math.Cos(emotionRenderer.AngleSad) * emotionRenderer.Radius) - EmotionSelectRenderer.pictureWidth / 2,
                                (int)(emotionSelector.Y + Math.Sin(emotionRenderer.AngleSad + offsetAngle) * emotionRenderer.Radius) - EmotionSelectRenderer.pictureHeight / 2,
                                EmotionSelectRenderer.pictureWidth, EmotionSelectRenderer.pictureHeight
                                );


                        // Mouse mode tests a one-pixel rectangle at the adjusted cursor against
                        // the boxes in the order happy, angry, sad, so happy wins where boxes
                        // overlap; sad counts only when ShowSad is set.
                        if (Input.mouseControl) {
                            Rectangle mouseRect = new Rectangle(
                                (int)Input.adjustedMousePos.X,
                                (int)Input.adjustedMousePos.Y,
                                1, 1);

                            if (mouseRect.Intersects(happyRect)) {
                                choice = 1;
                            } else if (mouseRect.Intersects(angryRect)) {
                                choice = 2;
                            } else if (emotionRenderer.ShowSad &&  mouseRect.Intersects(sadRect)) {
                                choice = 3;
                            }

                            // With the cursor on no box, Left, Right and the key toward sad (Down
                            // normally, Up when flipped) still choose.
                            if (choice == 0) {
                                if (state.Left)
                                    choice = 1;
                                else if (state.Right)
                                    choice = 2;
                                else if (emotionRenderer.ShowSad && ((!emotionRenderer.IsFlipped && state.Down) ||
                                                                     (emotionRenderer.IsFlipped && state.Up)))
                                    choice = 3;
                            }
                        } else {
                            emotionRenderer.showArrow = true;
                            // A centred stick keeps the previous aimAngle, so the last direction
                            // stays selected after release; Y is negated before atan2, so a
                            // positive sine here means the stick's Y was negative.
                            if (state.LeftThumbstick.X != 0f || state.LeftThumbstick.Y != 0f)
                                aimAngle = (float)Math.Atan2((double)(-1f * state.LeftThumbstick.Y),
                                    state.LeftThumbstick.X);

                            // Unflipped, only the lower half selects: a sine from 0 up to √3/2
                            // (within 60° of horizontal) picks left or right by the sign of the
                            // cosine, and a sine above √3/2, the 60° cone around straight down,
                            // picks sad. Example: aim 2.5 rad gives cos about -0.80 and sin about
                            // 0.60, so happy.
                            if (!emotionRenderer.IsFlipped) {
                                if (Math.Cos(aimAngle) < 0) {
                                    if (Math.Sin(aimAngle) >= 0 && Math.Sin(aimAngle) < Math.Sqrt(3) / 2) {
                                        choice = 1; //Left option
                                    }
                                }else{
                                    if (Math.Sin(aimAngle) >= 0 && Math.Sin(aimAngle) < Math.Sqrt(3) / 2) {
                                        choice = 2; //Right option
                                    }
                                }
                                if (emotionRenderer.ShowSad && Math.Sin(aimAngle) > Math.Sqrt(3) / 2 &&
                                    aimAngle != -1f)
                                    choice = 3; //Sad option
                            } else {
                                // In the flipped case the side bands mirror upward. Sad moves to
                                // the upward cone, sin < -√3/2.
                                if (Math.Cos(aimAngle) < 0) {
                                    if (aimAngle != -1f && Math.Sin(aimAngle) <= 0 && Math.Sin(aimAngle) > -(Math.Sqrt(3) / 2)) {
                                        choice = 1; //Left option
                                    }
                                }else{
                                    // The -1 guard matters here: cos(-1) is about 0.54 and sin(-1)
                                    // about -0.84, inside the band, so an untouched stick would
                                    // otherwise select angry.
                                    if (aimAngle != -1f && Math.Sin(aimAngle) <= 0 && Math.Sin(aimAngle) > -(Math.Sqrt(3) / 2)) {
                                        choice = 2; //Right option
                                    }
                                }
                                if (emotionRenderer.ShowSad && Math.Sin(aimAngle) < -(Math.Sqrt(3) / 2) &&
                                    aimAngle != -1f)
                                    choice = 3; //Sad option
                            }

                            // Handed to the renderer every update, including while it is still -1.
                            emotionRenderer.aimAngle = aimAngle;

                            // Digital directions act as a fallback only when the stick picked
                            // nothing.
                            if (choice == 0) {
                                if (state.Left)
                                    choice = 1;
                                else if (state.Right)
                                    choice = 2;
                                else if (emotionRenderer.ShowSad) {
                                    if ((!emotionRenderer.IsFlipped && state.Down) ||
                                        (emotionRenderer.IsFlipped && state.Up))
                                        choice = 3;
                                }
                            }
                        }

                        // Written every update, so the highlighted option follows input until one
                        // is confirmed.
                        emotionRenderer.Selected = choice;

                        // Confirming needs an option and the bubble's text fully shown (stored
                        // text equal to displayed text); any of LT, RT, X or A confirms.
                        if (choice != 0 && bubble.storedText.Equals(bubble.displayText)) {
                            if (state.LTPressed || state.RTPressed || state.XPressed || state.APressed) {
                                AudioManager.PlaySound("EmotionSelectorSelec", "menu_selection");

                                // Set before the teardown, so no later update reruns selection
                                // against destroyed sprites.
                                chosen = true;
                                bubble.Visible = false;

                                emotionSelector.destroy();

                                // One-shot effect: a 41x34, 17-frame strip run by its own animator
                                // and removed by DestroyAfterAnimation when that animation ends,
                                // drawn on the GUI layer.
                                TextureSprite emotionEffect = new TextureSprite(this._spriteHandler, "sprChoiceEffect_41x34_strip17", 41, 34);
                                emotionEffect.SpriteRenderer.loadTexture();

                                TextureSpriteAnimator emotionAnim = new TextureSpriteAnimator(level.sprites, 1);
                                emotionAnim.setAnimationDetails(0, 17, 0, 0, 0.06f, -1, "", 0, null);
                                emotionAnim.active = true;

                                emotionEffect.AddAnimator(emotionAnim);

                                DestroyAfterAnimation destroyAfterExpression = new DestroyAfterAnimation(level.sprites, emotionAnim);
                                emotionEffect.AddAnimator(destroyAfterExpression);

                                level.guiLayer.AddSprite(emotionEffect);

                                // Each case plays the option's sound, sets hero animation 12, 11
                                // or 13 and places the effect at its hit box shifted 9 right and 4
                                // up; a happy box at (100, 50) puts it at (109, 46).
                                switch(choice) {
                                    case 1: {
                                            AudioManager.PlaySound("EmotionSelectorHappy", "happy1");
                                            anims.setAnimation(12, true);
                                            emotionEffect.X = happyRect.X + 17 - 8;
                                            emotionEffect.Y = happyRect.Y - 4;
                                            break;
                                        }
                                    case 2: {
                                            AudioManager.PlaySound("EmotionSelectorAngry", "angry1");
                                            anims.setAnimation(11, true);
                                            emotionEffect.X = angryRect.X + 17 - 8;
                                            emotionEffect.Y = angryRect.Y - 4;
                                            break;
                                        }
                                    case 3: {
                                            AudioManager.PlaySound("EmotionSelectorSad", "sad1");
                                            anims.setAnimation(13, true);
                                            emotionEffect.X = sadRect.X + 17 - 8;
                                            emotionEffect.Y = sadRect.Y - 4;
                                            break;
                                        }
                                }

                                // onFinish is raised only after the bubble and wheel are gone and
                                // the effect is queued.
                                bubble.destroy();

                                if (this.onFinish != null) {
                                    this.onFinish(this, new EventFinishedArgs());
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
