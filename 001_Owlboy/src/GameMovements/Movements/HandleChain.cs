/*
 * Implements a handle hanging on a chain that the player hauls up with a web. TangleInWeb binds a
 * web anchor to the handle. While the anchor's settled sister end holds a WebHandle, Update raises
 * the handle toward topY and fires eventName on arrival. When the web holds something else, the
 * web is destroyed; when the anchor sprite is deleted, releaseEvent fires. Either way the anchor
 * is dropped and PullInChain lets the handle fall back to its starting height. A separate
 * repeating chain sprite is resized each tick to the distance the handle has risen.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class HandleChain: SpriteAnimator, IWebAttachable
    {
        readonly string eventName;
        readonly string releaseEvent;
        readonly ShakerMovement shakeMove;
        readonly TextureSprite sprChain;
        /// <summary>
        /// origY is the resting height and topY the target height; the visible chain length is
        /// always origY minus the current Y.
        /// </summary>
        readonly int origY;
        readonly int topY;
        /// <summary>
        /// Sub-pixel position; self.Y only receives its truncated value.
        /// </summary>
        float posY;
        float velocityY;
        TwigWebAnchor _webAnchor;
        int flashDelay;
        /// <summary>
        /// Pixels of travel left before the next chain sound, counted down by the absolute velocity
        /// each tick.
        /// </summary>
        float chainSoundCooldown;

        public HandleChain(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            topY = args[0].AsInt();
            eventName = args[1];
            LevelCreator.AddEvent(level, eventName);

            // The release event is optional and only read from a non-null third argument.
            if (args.Length > 2 && args[2].IsNotNull())
            {
                releaseEvent = args[2];
                LevelCreator.AddEvent(level, releaseEvent);
            }

            // Solid white shader, switched on while flashDelay is above zero to flash the handle.
            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.Shader.LoadEffect();

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            origY = self.Y;
            posY = self.Y;

            level.interactiveObjectList.Add(this);
            self.CreateAnimations(level, 1, false, null);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "", null);

            sprChain = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\chainLoop_16x128", 16, 128, self.X, self.Y, self.Layer, true);
            // A top-centre origin and Repeat let the 16 by 128 loop tile downward; keeping the
            // source height equal to the destination height tiles the texture instead of
            // stretching it.
            sprChain.origin = new Vector2(sprChain.Width / 2, 0);
            sprChain.TexRenderer.Repeat = true;
            sprChain.SetDestinationRectHeight(1);
            sprChain.TexRenderer.SetSourceRectHeight(1);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Counts down one per tick, so setting it to 7 gives a short white flash.
                flashDelay = Utility.StepTowards(flashDelay, 1, 0);
                self.TexRenderer.SetUseEffect(flashDelay > 0);

                if (_webAnchor != null)
                {
                    // The handle responds only once the sister end exists and its speed has
                    // dropped to zero or below; a web still in flight leaves it alone.
                    if (_webAnchor.SisterAnchor != null && _webAnchor.SisterAnchor.speed <= 0f)
                    {
                        if (_webAnchor.SisterAnchor.attachedObject is WebHandle handle)
                        {
                            if (self.Y > topY)
                            {
                                // Velocity steps by 0.1 per tick toward -4, that is upward, so
                                // full speed is reached after 40 ticks.
                                velocityY = Utility.StepTowards(velocityY, 0.1f, -4f);
                                posY += velocityY;
                                self.Y = (int)posY;

                                // A crush sound plays after every 15 pixels of travel, and a
                                // cooldown of 0 makes the first one play on the first moving tick.
                                chainSoundCooldown -= Utility.Abs(velocityY);

                                if (chainSoundCooldown <= 0f)
                                {
                                    chainSoundCooldown = 15f;
                                    AudioManager.PlaySound("HandleChainAttach", "crush");
                                }

                                // On arrival the handle snaps to topY, flashes, shakes and fires
                                // eventName. Velocity and cooldown are reset, and Y no longer
                                // exceeds topY, so this block does not run again.
                                if (self.Y <= topY)
                                {
                                    self.Y = topY;
                                    AudioManager.PlaySound("HandleChainStartEvent", "chainCount1");
                                    flashDelay = 7;
                                    shakeMove.SetShakeAmount(0f, 3f, true);
                                    StartEvent(eventName);
                                    velocityY = 0f;
                                    chainSoundCooldown = 0f;
                                }

                                // The anchor follows the handle's centre so the web stays attached
                                // to it while it moves.
                                _webAnchor.pos.X = self.X;
                                _webAnchor.pos.Y = self.CenterY;

                                sprChain.Y = self.Y + (self.Height / 2);
                                sprChain.SetDestinationRectHeight(origY - self.Y);
                                sprChain.TexRenderer.SetSourceRectHeight(sprChain.DestinationRect.Height);
                            }
                        }
                        else
                        {
                            // If the sister end holds anything other than a WebHandle, the web is
                            // torn down; frame 0 makes Tangleable true again.
                            _webAnchor.DestroyWebs();
                            _webAnchor = null;
                            self.Animator.CurrentFrame = 0;
                        }

                        // Once the anchor sprite is flagged for deletion the handle lets go and
                        // fires releaseEvent.
                        if (_webAnchor != null && _webAnchor.self.ShouldDelete())
                        {
                            _webAnchor = null;
                            self.Animator.CurrentFrame = 0;
                            StartEvent(releaseEvent);
                        }
                    }
                }
                else
                {
                    PullInChain();
                }
            }

            // Runs even while inactive and adds the shake offsets, so the chain stays under the
            // handle as it shakes.
            sprChain.Y = self.Y + (self.Height / 2) + self.offsetY;
            sprChain.X = self.X + self.offsetX;

            base.Update(parent);
        }

        public void PullInChain()
        {
            // The handle falls with velocity stepping toward 6, and a sound plays every 12 pixels.
            // At origY both Y and posY are reset so no fraction carries over.
            if (self.Y < origY)
            {
                velocityY = Utility.StepTowards(velocityY, 0.1f, 6);
                posY += velocityY;
                self.Y = (int)posY;

                chainSoundCooldown -= Utility.Abs(velocityY);

                if (chainSoundCooldown <= 0f)
                {
                    chainSoundCooldown = 12f;
                    AudioManager.PlaySound("HandleChainPullInChain", "break", 0f);
                }

                if (self.Y >= origY)
                {
                    self.Y = origY;
                    posY = origY;
                    AudioManager.PlaySound("HandleChainPullInChain2", "break");
                    flashDelay = 7;
                    shakeMove.SetShakeAmount(3f, 0f, true);
                    velocityY = 0;
                }

                // Update sets the chain's position again after this call, so only the height set
                // here lasts.
                sprChain.Y = self.Y;
                sprChain.SetDestinationRectHeight(origY - self.Y);
                sprChain.TexRenderer.SetSourceRectHeight(sprChain.DestinationRect.Height);
            }
        }

        /// <summary>
        /// Frame 1 marks the handle as tangled, which makes Tangleable false until the web is gone.
        /// </summary>
        public void TangleInWeb(TwigWebAnchor _webAnchor)
        {
            self.Animator.CurrentFrame = 1;
            this._webAnchor = _webAnchor;
            _webAnchor.attachedObject = this;
            _webAnchor.pos.X = self.X;
            _webAnchor.pos.Y = self.CenterY;
        }

        public bool Tangleable => self.Animator.CurrentFrame == 0;
    }
}
