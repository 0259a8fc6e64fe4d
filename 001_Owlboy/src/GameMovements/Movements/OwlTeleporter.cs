/*
 * Provides a teleporter NPC, used through flying interaction, that starts an optional event when
 * interacted with, plus helpers that animate a stored sprite teleporting out or in. OwlTeleporter
 * links to the first OwlTeleporterPad found in the level and mirrors its activation onto that pad
 * through SetActivate, the only path shown that makes the teleporter interactable. Teleport and
 * TeleportIn move a sprite to the hero's layer and attach a TeleportOut animator. That animator
 * drives a white blend shader, the sprite's scale and a separate white circle through a small
 * state machine, and keeps the sprite's movement animators and gravity off while it runs.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Option = GamedevUtility.Option<System.String>;

namespace Owlboy.GameMovements.Movements
{
    public class OwlTeleporter : BaseNPCMovement
    {
        /// <summary>
        /// Optional event name from the 'event' argument; it is registered with AddEvent at
        /// construction only when present.
        /// </summary>
        private readonly Option mTeleportEvent;
        private bool isActivated;
        private OwlTeleporterPad pad;

        public OwlTeleporter(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            mTeleportEvent = args.GetMaybe<string>("event");
            mTeleportEvent.Try(AddEvent);

            Tooltip = "teleport";
            IsFlyingInteraction = true;
            // Starts non-interactable; LoadAdditionalContent then reapplies the stored activation
            // state.
            IsInteractable = false;
        }

        public override void LoadAdditionalContent()
        {
            // Only the first pad returned is linked; with a null list the teleporter runs without
            // a pad.
            var padList = level.GetInteractiveAnimators<OwlTeleporterPad>();
            if (padList != null)
            {
                pad = padList[0];
            }

            // Pushes the activation state to the pad now that the pad is known, which covers a
            // SetActivate call made before it was found.
            SetActivate(isActivated);

            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Keeps interactability, the stored flag and the pad state in step; it can run before load
        /// because the pad is null-checked.
        /// </summary>
        public void SetActivate(bool act)
        {
            IsInteractable = act;
            isActivated = act;
            if (pad != null) pad.SetActive(isActivated);
        }

        public void Teleport(string spriteID, float sizeFactor)
        {
            // spriteID must be a key of level.storedSprites that holds a TextureSprite; the sprite
            // moves to the hero's layer, where the constructor also places the circle.
            var actor = (TextureSprite)level.storedSprites[spriteID];
            actor.Layer = level.hero.Layer;
            var sa = new TeleportOut(level, actor)
            {
                SizeFactor = sizeFactor,
            };
            actor.AddAnimator(sa);
        }

        public void TeleportIn(string spriteID, float sizeFactor)
        {
            var actor = (TextureSprite)level.storedSprites[spriteID];
            actor.Layer = level.hero.Layer;
            // Same animator as Teleport, but TeleportingIn makes it start in Disappear at scale 0
            // and run through the states in reverse.
            var sa = new TeleportOut(level, actor)
            {
                TeleportingIn = true,
                SizeFactor = sizeFactor,
            };
            actor.AddAnimator(sa);
        }

        public override void Interact()
        {
            // Starts the event only when the option holds a value; interaction is only enabled
            // through SetActivate.
            if (mTeleportEvent) StartEvent(mTeleportEvent.Value);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }

        /// <summary>
        /// Works on self and its own circle sprite. Going out, it starts in FadeToWhite with ratio
        /// rising 0.0075 per tick; on reaching 1 it moves to Disappear with ratio 2, so on the next
        /// tick, at 2.02, it destroys both the circle and the sprite.
        /// </summary>
        private class TeleportOut : SpriteAnimator
        {
            private readonly TextureSprite circle;
            /// <summary>
            /// Saved so the sprite's shader can be restored when teleporting in ends.
            /// </summary>
            private readonly SpriteShader origShader;
            private readonly BlendColorShader shader;
            private State state;
            private readonly Vector2 origOrigin;
            /// <summary>
            /// Shared progress value that each state reads on its own scale: 0 to 1 in TurnToCircle
            /// and FadeToWhite, and from -1 up to 2 in Disappear.
            /// </summary>
            private float ratio;

            private enum State
            {
                FadeToWhite,
                TurnToCircle,
                Disappear,
            }

            /// <summary>
            /// The circle starts at the sprite's centre with scale 0, and the sprite's shader is
            /// swapped for a white blend at alpha 0 as soon as the animator is built.
            /// </summary>
            public TeleportOut(Level level, TextureSprite self) : base(level, self)
            {
                circle = TextureSprite.CreateSprite(level, "sprWhiteCircle_64x64", 64, 64, self.CenterPos, level.hero.Layer);
                circle.setOriginMiddle();
                circle.SetScale(0.0f);
                origShader = self.Shader;
                shader = new BlendColorShader(_spriteHandler, Color.White, 0.0f);
                self.Shader = shader;
                origOrigin = self.origin;
                SizeFactor = 1.0f;
            }

            private bool teleportingIn;

            /// <summary>
            /// Must be set after construction, as the initializer does, because it replaces the
            /// FadeToWhite start state and the scale that the constructor leaves.
            /// </summary>
            public bool TeleportingIn
            {
                get { return teleportingIn; }
                set
                {
                    teleportingIn = value;
                    if (value)
                    {
                        // Teleporting in starts from the circle, with the sprite still shrunk to 0.
                        state = State.Disappear;
                        self.SetScale(0.0f);
                    }
                }
            }
            public float SizeFactor { get; set; }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // While inactive, the sprite keeps whatever scale and shader it was left with.
                if (!active) return;

                self.Alpha = 1.0f;
                // Reapplied on every tick, so movement and gravity stay off for the whole effect;
                // only the end of teleporting in turns them back on.
                SetMovementsActive(false);

                // The circle mirrors the sprite's shader and effect flag, so both render with the
                // same shader settings.
                circle.Shader = self.Shader;
                circle.UseEffect = self.UseEffect;

                switch (state)
                {
                    case State.FadeToWhite:
                        self.UseEffect = true;
                        // When teleporting in, this state runs last, with ratio falling 0.02 per
                        // tick from 1, which takes about 50 ticks; going out, ratio rises 0.0075
                        // per tick, which takes about 134 ticks.
                        ratio += TeleportingIn ? -0.02f : 0.0075f;
                        shader.Alpha = Utility.Max(ratio, 1);

                        if (ratio >= 1 || (TeleportingIn && ratio <= 0))
                        {
                            if (TeleportingIn)
                            {
                                // Teleporting in ends here: the origin, effect flag and shader are
                                // restored, the circle is removed, movement is switched back on
                                // and this animator detaches; the return skips the rest of the
                                // tick.
                                self.origin = origOrigin;
                                self.UseEffect = false;
                                circle.destroy();
                                self.Shader = origShader;
                                self.RemoveAnimator<TeleportOut>();
                                SetMovementsActive(true);
                                return;
                            }

                            state = State.Disappear;
                            ratio = 2;
                        }
                        break;

                    case State.TurnToCircle:
                        self.UseEffect = true;
                        ratio += TeleportingIn ? -0.02f : 0.02f;
                        // When teleporting in, ratio falls from 1 to 0, so the sprite's scale
                        // grows from 0 to 1 while the circle shrinks from SizeFactor to 0; e.g. at
                        // ratio 0.5 the sprite's scale is 0.5 under EaseInOutSine.
                        var circleAlpha = Tween.ByFunction(1.0f, 0.0f, ratio, Tween.EaseInOutSine);
                        var chipAlpha = Tween.ByFunction(0.0f, 1.0f, ratio, Tween.EaseOutSine);

                        self.SetScale(circleAlpha);
                        circle.SetScale(chipAlpha * SizeFactor);
                        circle.Alpha = 1.0f;

                        if (ratio >= 1 || (TeleportingIn && ratio <= 0))
                        {
                            if (!TeleportingIn)
                            {
                                ratio = 0;
                                state = State.Disappear;
                                return;
                            }

                            // Teleporting in continues into FadeToWhite with ratio 1, where it
                            // then counts down from 1 to 0.
                            ratio = 1;
                            state = State.FadeToWhite;
                        }
                        break;

                    case State.Disappear:
                        self.UseEffect = true;
                        // Teleporting in enters this state first, with ratio 0.
                        ratio += TeleportingIn ? -0.02f : 0.02f;

                        if (ratio > 1 || (TeleportingIn && ratio <= 0))
                        {
                            // Maps ratio onto 0..1 for the circle: teleporting in, ratio 0 to -1
                            // gives alpha 1 to 0, so the circle grows from 0 to SizeFactor; e.g.
                            // ratio -0.5 gives alpha 0.5.
                            var alpha = TeleportingIn ? ratio + 1f : ratio - 1;
                            var shrinkCircle = Tween.ByFunction(1.0f, 0.0f, alpha, Tween.EaseInSine);
                            circle.SetScale(shrinkCircle * SizeFactor);

                            if (ratio >= 2)
                            {                                
                                circle.destroy();
                                self.destroy();
                                return;
                            }

                            // After ratio passes -1, in about 51 ticks, the circle is at full size
                            // and TurnToCircle takes over with ratio 1.
                            if (TeleportingIn && ratio < -1)
                            {
                                state = State.TurnToCircle;
                                ratio = 1;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Each optional movement animator is toggled only if present, but the sprite must have
            /// a Gravity animator, because MustGetAnimator is used for it.
            /// </summary>
            private void SetMovementsActive(bool active)
            {
                var platformMovement = self.TryGetAnimator<PlatformMovement>();
                var gazGunnerMovement = self.TryGetAnimator<GunnerAlphonseMovement>();
                var spinnerGunnerMovement = self.TryGetAnimator<GunnerSpiderguyMovement>();
                var mechanicMovement = self.TryGetAnimator<MechanicMovement>();
                if (platformMovement) platformMovement.Value.active = active;
                if (gazGunnerMovement) gazGunnerMovement.Value.active = active;
                if (spinnerGunnerMovement) spinnerGunnerMovement.Value.active = active;
                if (mechanicMovement) mechanicMovement.Value.active = active;
                self.MustGetAnimator<Gravity>().active = active;
            }
        }
    }
}
