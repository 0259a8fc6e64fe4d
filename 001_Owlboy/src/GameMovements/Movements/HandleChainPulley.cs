/*
 * Implements a chain handle that the hero grabs and pulls up in steps. Interact attaches a
 * HeroPullHandleChainMove to the hero. Each tick Update takes one pull from it, and a pull gives
 * the handle an upward velocity of -1. Reaching topY fires eventName, unless startEventOnPull
 * makes the first pull from rest fire it instead. With a release event, a handle that is not held
 * sinks back under rising velocity, ticking every 45 ticks, and fires releaseEvent at its starting
 * height. Without one, the handle stays where the pulls left it. ReleaseGrab ends the hold, and
 * Reset snaps the handle home without firing anything.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class HandleChainPulley: BaseNPCMovement, ICarryItem, ICanGrab, ITwigGrapplePoint, IShootable
    {
        readonly string eventName;
        readonly string releaseEvent;
        readonly ShakerMovement shakeMove;
        readonly TextureSprite sprChain;
        readonly int origY;
        readonly int topY;
        /// <summary>
        /// Set only when a third argument names a release event; without it the handle never sinks
        /// back.
        /// </summary>
        bool hasReleaseEvent;
        float posY;
        float velocityY;
        TwigWebAnchor _webAnchor;
        int flashDelay;
        float chainSoundCooldown;
        HeroPullHandleChainMove heroPullMove;
        /// <summary>
        /// The fourth argument must be exactly "true" to fire eventName on the first pull rather
        /// than on reaching topY.
        /// </summary>
        bool startEventOnPull;

        public HandleChainPulley(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            AdjustAngleOnGrab = false;
            Tooltip = "grab";
            IsFlyingInteraction = true;
            
            topY = args[0].AsInt();
            // Joining the enemy list lets shots and twig webs reach it through the IShootable
            // members below.
            level.AddToEnemyList(self);

            eventName = args[1];
            LevelCreator.AddEvent(level, eventName);

            if (args.Length > 2 && args[2].IsNotNull())
            {
                hasReleaseEvent = true;
                releaseEvent = args[2];
                LevelCreator.AddEvent(level, releaseEvent);
            }

            if (args.Length > 3 && args[3].IsNotNull())
            {
                startEventOnPull = args[3] == "true";
            }

            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.Shader.LoadEffect();

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            origY = self.Y;
            posY = self.Y;

            level.AddToInteractors(this);
            self.CreateAnimations(level, 1, false, null);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "", null);

            sprChain = TextureSprite.CreateSprite(level, "Levels\\DungeonPirate\\chainLoop_16x128", 16, 128, self.X, self.Y, self.Layer, true);
            sprChain.origin = new Vector2(sprChain.Width / 2, 0);
            sprChain.TexRenderer.Repeat = true;
            sprChain.SetDestinationRectHeight(1);
            sprChain.TexRenderer.SetSourceRectHeight(1);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                flashDelay = Utility.StepTowards(flashDelay, 1, 0);
                self.TexRenderer.SetUseEffect(flashDelay > 0);

                // Tooltips differ by control scheme. With a gamepad, only "release" shows once the
                // handle is at the top.
                if(heroPullMove != null)
                {
                    if (Input.mouseControl)
                    {
                        level.guiUpdater.SetTooltipRightTop("move", "key", "w");
                        level.guiUpdater.SetTooltipRight("release", "mouseRight");
                    }
                    else
                    {
                        if (self.Y <= topY)
                        {
                            level.guiUpdater.SetTooltipRight("release", "LT", "", false, true, false);
                        }
                        else
                        {
                            level.guiUpdater.SetTooltipRight("move", "Up", "", false, true, false);
                            level.guiUpdater.SetTooltipLeft("release", "LT");
                        }
                    }

                    // GetPull clears its value on reading, so each pull is applied once; a pull
                    // resets the tick cooldown to 45 so the sink ticks start over.
                    var pull = heroPullMove.GetPull();
                    if(pull > 0)
                    {
                        velocityY = -1;
                        chainSoundCooldown = 45f;
                        AudioManager.PlaySound("HandleChainPulleyPull", "crush", -6f);

                        shakeMove.SetShakeAmount(2f, 0f, true);

                        // Keeps the handle updating while off screen, so it can finish sinking and
                        // fire its release event.
                        self.UpdateOffscreen = true;
                        if(self.Y == origY)
                        {
                            // Lifting the handle one pixel off origY lets the movement block below
                            // run in this same tick, since it needs Y below origY.
                            self.Y--;
                            posY--;
                            if (startEventOnPull)
                            {
                                StartEvent(eventName);
                            }
                        }
                    }
                }
                if (self.Y < origY)
                {
                    if (hasReleaseEvent)
                    {
                        if (heroPullMove == null)
                        {
                            // With a release event and no hero holding on, velocity steps by 0.05
                            // toward 0.12, so a pull of -1 turns into a slow sink after about 23
                            // ticks.
                            velocityY = Utility.StepTowards(velocityY, 0.05f, 0.12f);
                        }
                        else
                        {
                            // While held, velocity only decays to 0, so the handle coasts up and
                            // then holds its height.
                            velocityY = Utility.StepTowards(velocityY, 0.05f, 0f);
                        }
                    }
                    else
                    {
                        velocityY = Utility.StepTowards(velocityY, 0.05f, 0);
                    }
                    posY += velocityY;
                    self.Y = (int)posY;
                    // Velocity is negative only while a pull is rising, and positive only in the
                    // sinking case above, so release is only reached when a release event exists.
                    if(velocityY < 0f)
                    {
                        if (self.Y <= topY)
                        {
                            // When startEventOnPull is set, the event already fired on leaving
                            // origY, so arriving at the top only flashes and shakes.
                            if (!startEventOnPull)
                            {
                                StartEvent(eventName);
                            }
                            self.Y = topY;
                            posY = topY;
                            velocityY = 0;
                            flashDelay = 7;
                            chainSoundCooldown = 0;
                            shakeMove.SetShakeAmount(0f, 3f, true);
                            AudioManager.PlaySound("HandleChainStartEvent", "chainCount1");
                        }

                    }
                    else if(velocityY > 0f)
                    {
                        if (self.Y >= origY)
                        {
                            AudioManager.PlaySound("HandleChainPulleyReleased", "break");
                            AudioManager.PlaySound("ChainIsReleased", "pullChain1");
                            flashDelay = 7;
                            shakeMove.SetShakeAmount(3f, 0f, true);
                            velocityY = 0;
                            StartEvent(releaseEvent);
                            self.UpdateOffscreen = false;
                            // Snaps both the integer and float positions home so no fraction is
                            // carried into the next pull.
                            posY = self.Y = origY;
                        }
                        else
                        {
                            // Here the cooldown counts ticks, not pixels, giving one pitched tick
                            // sound and shake every 45 ticks while sinking.
                            chainSoundCooldown--;
                            if(chainSoundCooldown <= 0)
                            {
                                chainSoundCooldown = 45f;
                                var randomPitch = Utility.Randomize(0.25f);
                                AudioManager.PlaySoundPitched("HandleChainPulleyTick", "chaintimer03", randomPitch, -6, true);

                                shakeMove.SetShakeAmount(2f, 0f, true);
                            }
                        }
                    }
                }
            }

            sprChain.Y = self.Y + (self.Height / 2) + self.offsetY;
            sprChain.X = self.X + self.offsetX;
            // The chain is resized every tick, including while inactive, to the distance between
            // origY and the handle.
            sprChain.SetDestinationRectHeight(origY - self.Y);
            sprChain.TexRenderer.SetSourceRectHeight(sprChain.DestinationRect.Height);

            base.Update(parent);
        }

        public override void Interact()
        {
            // Drawn one step above the hero and on its layer while held; ReleaseGrab puts it one
            // step below.
            self.zOrder = level.hero.zOrder + 1;
            self.Layer = level.hero.Layer;
            heroPullMove = new HeroPullHandleChainMove(level, level.heroMove, this);
            level.hero.AddAnimator(heroPullMove);
            level.heroMove.CarryingSprite = self;
            AudioManager.PlaySound("HandleChainPulleyInteract", "sndHit");
            
            // Pickup effect above the hero, with a very large zOrder so it draws over the scene.
            TextureSprite key = EffectCreator.CreateSpriteAnimationEffect(
                     level,
                     "Effects\\sprPickupEffect_67x26_strip7",
                     level.hero.X, level.hero.Y - 32, 0.08f, level.spriteLayer);
            key.zOrder = 100000000;
            key.setOriginMiddle();

            level.TooltipCheck("release");
        }

        public void Reset()
        {
            // Used to put the handle back at rest without firing eventName or releaseEvent.
            flashDelay = 7;
            shakeMove.SetShakeAmount(3f, 0f, true);
            velocityY = 0;
            self.UpdateOffscreen = false;
            posY = self.Y = origY;
        }

        public void ReleaseGrab()
        {
            // Does nothing unless a hero is holding on, so repeated release calls are harmless.
            if (heroPullMove != null)
            {
                self.zOrder = level.hero.zOrder - 1;
                level.heroMove.CarryingSprite = null;
                heroPullMove.RestoreHeroControl();

                level.heroMove.animator.setAnimation(60);

                heroPullMove = null;
            }
        }

        public bool AdjustAngleOnGrab { get; set; }
        public bool CanPickUp(Microsoft.Xna.Framework.Rectangle carrierColRect)
        {
            // Always false, so the generic carry check never picks this handle up; grabbing goes
            // through Interact.
            return false;
        }
        public bool PickUp(Sprite carrySprite)
        {
            return true;
        }
        public void Throw(Rad angle)
        {

        }

        /// <summary>
        /// The grapple target is the centre of the drawn rectangle.
        /// </summary>
        public Option<Vector2> GetGrapplePoint()
        {
            return self.RealDestRect.Center.AsVector2();
        }

        // IShootable Functions
        public bool DropGunnerOnIntersect => true;
        public BulletCollisionType bulletCollision => BulletCollisionType.Nothing;
        public bool IgnoreAim => false;
        /// <summary>
        /// A shot that reaches the handle grabs it just like Interact.
        /// </summary>
        public void IntersectAction() => Interact();
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
        }
        public bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Only a twig web hit counts, and it gives a click and a shake without moving the
            // handle.
            if (action == "twigWeb")
            {
                AudioManager.PlaySound("TwigHandleHit", "click");
                shakeMove.SetShake(2f, 2f);
                return true;
            }

            return false;
        }
    }

}
