using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// This event changes the layer tint to a specific color. There are multiple
    /// constructors for this event.
    /// </summary>
    public class ChangeLayerTint : GameEvent
    {
        #region Variables

        private SpriteList[] layers;
        private Color color;
        private Color[] colors;
        /// <summary>
        /// Holds the original color values for the layers
        /// </summary>
        private Color[] origColors;
        private bool changeSkyColor, instant, toNight;
        private float percent;

        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create the event for changing the layer tints with a specific
        /// Color. This constructor will also assume you
        /// want to instantly set the tint and not do it gradually.
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="color">The color being changed to</param>
        /// <param name="layers">The layers being affected. If a layer is layer 
        /// -1, the skycolor will change instead.</param>
        public ChangeLayerTint(EventQueue thisQueue, Color color, params int[] layers) : base(thisQueue)
        {
            this.color = color;
            this.layers = new SpriteList[layers.Length];
            origColors = new Color[layers.Length];

            // This constructor always makes the change instant. The gradual path only starts when
            // the overload below clears the instant flag.
            instant = true;
            toNight = true;
            percent = 0;

            for (int i = 0; i < layers.Length; i++)
            {
                // -1 selects the backdrop (sky) colour instead of a layer. Its original colour is
                // stored in slot 0, and that slot of this.layers stays null.
                if (-1 == layers[i])
                {
                    changeSkyColor = true;
                    origColors[0] = level.backdropColor;
                }
                else
                {
                    this.layers[i] = thisQueue.GetSpriteLayer(layers[i]);
                    if (this.layers[i].LayerTint.HasValue)
                    {
                        origColors[i] = this.layers[i].LayerTint.Value;
                    }
                    else
                    {
                        origColors[i] = Color.White;
                    }
                }
            }
        }

        /// <summary>
        /// Create the event for changing layer tints with a specific
        /// color. This constructor lets you specify if the color tint should
        /// be instant or not
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="color">The color the layers will be changed to</param>
        /// <param name="instant">Weither the color tints should be gradual or not</param>
        /// <param name="layers">The layers being affected</param>
        public ChangeLayerTint(EventQueue thisQueue, Color color, bool instant, params int[] layers) : this(thisQueue, color, layers)
        {
            this.instant = instant;

            if (!instant)
            {
                percent = 0;
            }
            // toNight is always true after the chained constructor, so this branch never runs.
            if (!toNight)
            {
                this.color = Color.White;
            }

        }

        /// <summary>
        /// Create the event for changing the layer tints with a specific set
        /// of colors (1 color for each layer respectively)
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="colors">The colors being changed to</param>
        /// <param name="instant">Weither the color tints should be gradual or not</param>
        public ChangeLayerTint(EventQueue thisQueue, Color[] colors, bool instant) : base(thisQueue)
        {
            this.colors = colors;
            this.instant = instant;
            layers = new SpriteList[colors.Length];
            origColors = new Color[colors.Length];

            // For an array of colours, slot 0 is the backdrop and slot i is sprite layer i-1, e.g.
            // 3 colours give the backdrop plus layers 0 and 1.
            if (instant)
            {
                // percent is set to 1 here, but the first update still adds 0.0015 when the sum
                // stays at or below 1. Even when instant, the blend reaches the target only during
                // update; createEvent does nothing for the colour-array form.
                percent = 1;
            }
            for (int i = 0; i < colors.Length; i++)
            {
                if (i == 0)
                {
                    origColors[i] = level.backdropColor;
                }
                else
                {
                    layers[i - 1] = thisQueue.GetSpriteLayer(i - 1);

                    if (!layers[i - 1].LayerTint.HasValue)
                    {
                        origColors[i] = Color.White;
                    }
                    else
                    {
                        origColors[i] = layers[i - 1].LayerTint.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the event by setting the layers tints to the color given in the constructor
        /// (instantly)
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            // Only the single-colour instant form finishes inside createEvent. The gradual and
            // colour-array forms finish in update.
            if (instant && colors == null)
            {
                if (!changeSkyColor)
                {
                    foreach (SpriteList layer in layers)
                    {
                        layer.LayerTint = color;
                    }
                }
                else
                {
                    level.backdropColor = color;
                }
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }

        /// <summary>
        /// Update the event by gradually setting the layers tints to the new colors.
        /// </summary>
        /// <param name="gameTime">GameTime object</param>
        public override void update(GameTime gameTime)
        {
            if (colors == null)
            {
                if (!instant)
                {
                    bool willEnd = false;
                    // The step is 0.0015 per update call, not per second, so a full fade takes
                    // about 667 updates (roughly 11 s at 60 updates a second). When the next step
                    // would pass 1 the event ends and percent stays at its last value below 1, so
                    // the final colour can sit slightly short of the target.
                    if (percent + 0.0015f <= 1f)
                    {
                        percent += 0.0015f;
                    }
                    else
                    {
                        willEnd = true;
                    }

                    for (int i = 0; i < layers.Length; i++)
                    {
                        Color origColor = origColors[i];

                        // The difference is computed from the original colour each frame, not from
                        // the current one, so the blend is linear: orig - (orig - target) *
                        // percent, e.g. R 255 to 55 at percent 0.5 gives 155.
                        int rDecrement = (int)((origColor.R - color.R) * percent);
                        int gDecrement = (int)((origColor.G - color.G) * percent);
                        int bDecrement = (int)((origColor.B - color.B) * percent);

                        // When the backdrop was selected, each pass writes the backdrop colour, so
                        // with several entries the last one wins.
                        if (!changeSkyColor)
                        {
                            layers[i].LayerTint = new Color(origColor.R - rDecrement, origColor.G - gDecrement, origColor.B - bDecrement);
                        }
                        else
                        {
                            level.backdropColor = new Color(origColor.R - rDecrement, origColor.G - gDecrement, origColor.B - bDecrement);
                        }
                    }

                    if (willEnd)
                    {
                        onFinish(this, new EventFinishedArgs());
                        destroy();
                    }
                }
            }
            else
            {
                bool willEnd = false;
                if (percent + 0.0015f <= 1f)
                {
                    percent += 0.0015f;
                }
                else
                {
                    willEnd = true;
                }

                for (int i = 0; i < colors.Length; i++)
                {
                    Color origColor = origColors[i];

                    int rDecrement = (int)((origColor.R - colors[i].R) * percent);
                    int gDecrement = (int)((origColor.G - colors[i].G) * percent);
                    int bDecrement = (int)((origColor.B - colors[i].B) * percent);

                    if (i != 0)
                    {
                        layers[i - 1].LayerTint = new Color(origColor.R - rDecrement, origColor.G - gDecrement, origColor.B - bDecrement);
                    }
                    else
                    {
                        level.backdropColor = new Color(origColor.R - rDecrement, origColor.G - gDecrement, origColor.B - bDecrement);
                    }
                }

                if (willEnd)
                {
                    onFinish(this, new EventFinishedArgs());
                    destroy();
                }
            }
        }

    }

    /// <summary>
    /// Event to control visibility (active) of a SpriteLayer.
    /// </summary>
    public class ChangeLayerVisibility : GameEvent
    {
        private readonly string layerName;
        private readonly bool visible;

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Constructor to make a new ChangeLayerVisibility EventClass.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="layerName">The SpriteLayer name that the event will target.</param>
        /// <param name="visible">The visibility/active state to change to.</param>
        public ChangeLayerVisibility(EventQueue thisQueue, string layerName, bool visible) : base(thisQueue)
        {
            this.layerName = layerName;
            this.visible = visible;
        }

        /// <summary>
        /// Activate the event.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();
            // The dictionary indexer throws if no layer has this name.
            var layer = level.layerDictionary[layerName];
            layer.Active = visible;

            //Event End
            destroy();
            // destroy runs before onFinish here; keep this order unless the queue is known to
            // accept both.
            onFinish(this, new EventFinishedArgs());
        }
    }

    /// <summary>
    /// This event queue sets off an event that loads in a new map.
    /// </summary>
    public class ChangeMapEvent : GameEvent
    {
        #region Variables

        protected Screens.MainGameFrame thisFrame;
        protected string mapName;
        protected Point position;
        protected ScreenManagement.Transitions transition;
        protected bool loadingIsSlow;
        protected ScreenManager screenManager;
        protected Option<Color> loadScreenColor;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        public ChangeMapEvent(EventQueue thisQueue, string mapName, int heroX, int heroY, bool loadingIsSlow, ScreenManagement.Transitions  transition, Option<Color> loadScreenColor) : base(thisQueue)
        {
            this.mapName = mapName;
            position = new Point(heroX, heroY);
            this.transition = transition;
            this.loadingIsSlow = loadingIsSlow;
            this.loadScreenColor = loadScreenColor;
        }

        /// <summary>
        /// Create the event.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();
            thisFrame = thisQueue.GetGameFrame();
            thisFrame.transitionType = transition;
            // The handler is attached after ExitScreen. This relies on OnClose being raised later,
            // once the exit transition ends, and not inside ExitScreen itself.
            thisFrame.ExitScreen();
            thisFrame.OnClose += LoadNextScreen;
        }

        protected virtual void LoadNextScreen()
        {
            // The loading screen calls LoadNextGameScreen once it is ready, so the map change
            // happens only after the current frame has closed.
            LoadingScreen.Load
            (
                GameInfo.ScreenManager,
                LoadNextGameScreen,
                loadingIsSlow,
                false,
                false,
                loadScreenColor.ToNullable()
            );
        }

        protected virtual void LoadNextGameScreen(object o, EventArgs e)
        {
            GameMovements.LevelCreator.MoveToMap
            (
                mapName, 
                level.CurrentPlayerInfo, 
                null,
                position.X,
                position.Y, 
                null, 
                false, 
                null, 
                transition
            );
        }
    }

    public class ChangeMapKeepMusic : ChangeMapEvent
    {
        public ChangeMapKeepMusic(EventQueue thisQueue, string mapName, int heroX, int heroY, bool loadingIsSlow, Transitions transition, Option<Color> loadScreenColor) :
            base(thisQueue, mapName, heroX, heroY, loadingIsSlow, transition, loadScreenColor)
        {
        }

        public override void createEvent()
        {
            // This is set before base.createEvent starts the exit, so that it is already in place
            // when the screen begins to close.
            level.heroMove.ContinueMusicOnDeath = true;
            base.createEvent();
        }

        protected override void LoadNextScreen()
        {
            // The load screen colour passed in is not used here; the default load screen colour is
            // always used.
            LoadingScreen.Load
            (
                GameInfo.ScreenManager,
                LoadNextGameScreen,
                loadingIsSlow,
                false,
                false,
                null
            );
        }

        protected override void LoadNextGameScreen(object o, EventArgs e)
        {
            // The extra trailing arguments are what separate this from the base MoveToMap call,
            // the last of them being true.
            GameMovements.LevelCreator.MoveToMap
            (
                mapName,
                level.CurrentPlayerInfo,
                null,
                position.X,
                position.Y,
                null,
                false,
                null,
                transition,
                1f,
                null,
                true
            );
        }
    }


    /// <summary>
    /// This event queue changes sets off an event to change the 
    /// animation of a sprite
    /// </summary>
    public class ChangeSpriteAnimation : GameEvent
    {
        #region Variables

        private string spriteName, animId;
        private int animationNum;
        private bool forceAnimation;
        /// <summary>
        /// Whether this event should wait for the animation to finish
        /// </summary>
        public bool Wait;
        private Sprite target;
        private bool activate;
        /// <summary>
        /// -1 means "not set" for both startFrame and freezeFrame.
        /// </summary>
        private int startFrame = -1;
        private int freezeFrame = -1;

        /// <summary>
        /// This will hold the animator instance for the animation event to
        /// animate the sprite
        /// </summary>
        private TextureSpriteAnimator anims;

        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create the event for changing the sprite's animation
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="spriteName">The sprite being changed</param>
        /// <param name="animNum">The animation number to change to</param>
        /// <param name="force">Whether the animation should
        /// restart if it is currently playing</param>
        public ChangeSpriteAnimation(EventQueue thisQueue, string spriteName, int animNum, bool force) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.animationNum = animNum;
            this.forceAnimation = force;
        }

        /// <summary>
        /// Create the event for changing the sprite's animation
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="spritename">The sprite being changed</param>
        /// <param name="animId">The animation id (from spritename.plist)</param>
        /// <param name="force">Whether the animation should
        /// restart if it is currently playing</param>
        public ChangeSpriteAnimation(EventQueue thisQueue, string spriteName, string animId, bool force, int freezeFrame = -1) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.animId = animId;
            this.forceAnimation = force;
            this.freezeFrame = freezeFrame;
        }

        /// <summary>
        /// Create the event for changing the sprite's animation
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="spritename">The sprite being changed</param>
        /// <param name="animId">The animation id (from spritename.plist)</param>
        /// <param name="force">Whether the animation should
        /// restart if it is currently playing</param>
        public ChangeSpriteAnimation(EventQueue thisQueue, string spriteName, string animId, bool force, int startFrame, bool activate = false, int freezeFrame = -1) : this(thisQueue, spriteName, animId, force, -1)
        {
            this.startFrame = startFrame;
            this.activate = activate;
            this.freezeFrame = freezeFrame;
        }

        /// <summary>
        /// Create the event for changing the sprite's animation
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="spriteName">The sprite being changed</param>
        /// <param name="animNum">The animation number to change to</param>
        /// <param name="force">Whether the animation should
        /// restart if it is currently playing</param>
        public ChangeSpriteAnimation(EventQueue thisQueue, string spriteName, int animNum, bool force, int startFrame, bool activate = false, int freezeFrame = -1) : this(thisQueue, spriteName, animNum, force)
        {
            this.startFrame = startFrame;
            this.activate = activate;
            this.freezeFrame = freezeFrame;
        }

        /// <summary>
        /// Create the event and change the sprite animation
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            target = thisQueue.GetSprite(spriteName);
            // CurrentSprite becomes null when the target is not a TextureSprite.
            thisQueue.CurrentSprite = target as TextureSprite;
            TextureSpriteAnimator anims = target.GetAnimator<TextureSpriteAnimator>();
            if (null != anims)
            {
                if (!string.IsNullOrEmpty(animId))
                {
                    // When animId is given, the index it resolves to replaces animationNum, so
                    // that update compares against the animation that actually started.
                    animationNum = anims.PlayAnimation(animId, forceAnimation);
                    if (animationNum == -1)
                    {
                        throw new ArgumentException("Animation \"" + animId + "\" not found in sprite: " + target.spriteID);
                    }
                }
                else
                {
                    anims.PlayAnimation(animationNum, forceAnimation);
                }

                if(startFrame != -1)
                {
                    anims.CurrentFrame = startFrame;
                }

                this.anims = anims;
            }
            else
            {
                throw new ArgumentException("No Animations found in sprite: " + target.spriteID);
            }

            // The event stays alive only when Wait is set or a freezeFrame is given. With a
            // freezeFrame, update never finishes it, so the caller must end it another way.
            if(!Wait && freezeFrame == -1)
            {
                target = null;
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }

        public override void update(GameTime gameTime)
        {
            if(target != null && anims != null)
            {
                if(freezeFrame == -1)
                {
                    //wait
                    if (anims.CurrentAnimation == animationNum && anims.AnimationFinished)
                    {
                        target = null;
                        onFinish(this, new EventFinishedArgs());
                        destroy();
                    }
                }
            }
        }
    }

    /// <summary>
    /// This event queue changes sets off an event to change the 
    /// animation of a sprite
    /// </summary>
    public class ChangeSpriteAnimationFrame : GameEvent
    {
        #region Variables

        private string spriteName;
        private int frameNum;
        private int freezeFrame;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        public ChangeSpriteAnimationFrame(EventQueue thisQueue, string spriteName, int frameNum) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.frameNum = frameNum;
            this.freezeFrame = -1;
        }

        public ChangeSpriteAnimationFrame(EventQueue thisQueue, string spriteName, int frameNum, bool freezeFrame) : this(thisQueue, spriteName, frameNum)
        {
            // Freezing happens at the frame that was just set, and the bool's value is ignored:
            // passing false still freezes.
            this.freezeFrame = frameNum;
        }

        /// <summary>
        /// Create the event and change the sprite animation
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite = thisQueue.GetSprite(spriteName);
            // Every TextureSpriteAnimator on the sprite is moved to the frame, not only the first
            // one.
            foreach (SpriteAnimator anim in sprite.SpriteAnimators)
            {
                if (anim is TextureSpriteAnimator texAnimator)
                {
                    texAnimator.CurrentFrame = frameNum;
                    texAnimator.FreezeFrame = freezeFrame;
                }
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event class that changes a sprite's animation and freezes it once it has reached
    /// a certain frame.
    /// </summary>
    public class AnimationAndFreezeEvent : GameEvent
    {
        private string spriteName, animName;
        private int freezeFrame;
        private TextureSpriteAnimator anim;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;

        /// <summary>
        /// Constructor to create a new AnimationAndFreezeEvent
        /// </summary>
        /// <param name="thisQueue">The source event queue</param>
        /// <param name="spriteName">The sprite being changed</param>
        /// <param name="animName">The animation name</param>
        /// <param name="freezeFrame">The number of the frame to freeze at</param>
        public AnimationAndFreezeEvent(EventQueue thisQueue, string spriteName, string animName, int freezeFrame) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.animName = animName;
            this.freezeFrame = freezeFrame;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite = thisQueue.GetSprite(spriteName);
            anim = sprite.GetAnimator<TextureSpriteAnimator>();

            if (anim != null)
            {
                anim.setAnimation(animName, true);
            }
            else
            {
                throw new ArgumentException("No anim found");
            }
            // onFinish fires right away so the queue does not wait for the freeze; the event
            // itself stays alive until update sees the frame or a different animation.
            onFinish(this, new EventFinishedArgs());
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        /// <param name="gameTime"></param>
        public override void update(GameTime gameTime)
        {
            // If something else changes the animation before freezeFrame is reached, the event
            // ends without freezing.
            if (anim.AnimationPlaying != animName)
            {
                destroy();
            }
            else if (anim.CurrentFrame == freezeFrame)
            {
                anim.FreezeFrame = freezeFrame;
                destroy();
            }

            base.update(gameTime);
        }
    }

    /// <summary>
    /// Change the specified sprite's event.
    /// 
    /// Note that if <paramref name="eventName"/> is "none" the
    /// spirte's OnCheck event will be cleared.
    /// </summary>
    public class ChangeSpriteEvent : GameEvent
    {
        #region Variables

        private string spriteName;
        public string eventName;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create a new instance of <see cref="ChangeSpriteEvent"/>.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="spriteName">The name of the sprite that will have
        /// their event changed.</param>
        /// <param name="eventName">The new eventName for the sprite.
        /// Will reset to default event if this is set to "none".</param>
        public ChangeSpriteEvent(EventQueue thisQueue, string spriteName, string eventName) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.eventName = eventName;
        }

        /// <summary>
        /// Activate the event.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite = thisQueue.GetSprite(spriteName);
            // Only the exact lowercase "none" clears the OnCheck event; "None" would be stored as
            // an event name.
            if (eventName != "none")
            {
                sprite.AlterableStrings["eventOnCheck"] = eventName;
            }
            else
            {
                sprite.AlterableStrings["eventOnCheck"] = "";
            }

            onFinish(this, new EventFinishedArgs());
            destroy();

        }
    }

    /// <summary>
    /// Change the specified sprite's spriteAnimator's active state.
    /// </summary>
    public class ChangeSpriteMovementEvent : GameEvent
    {
        private string spriteName, movementName;
        private bool active, willDestroy;

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;

        /// <summary>
        /// Create a new Instance of <see cref="ChangeSpriteMovementEvent"/>.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="spriteName">The name of the sprite owning the spriteAnimator.</param>
        /// <param name="movementName">The spriteAnimator's name.</param>
        /// <param name="active">Set the spriteAnimator as active or not.</param>
        public ChangeSpriteMovementEvent(EventQueue thisQueue, string spriteName, string movementName, bool active, bool willDestroy) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.active = active;
            this.movementName = movementName;
            this.willDestroy = willDestroy;
        }

        /// <summary>
        /// Activate the event.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite;

            // "hero" resolves straight to the level's hero rather than going through the queue's
            // sprite lookup.
            if(spriteName == "hero")
            {
                sprite = level.hero;
            }
            else
            {
                sprite = thisQueue.GetSprite(spriteName);
            }


            bool success = false;
            foreach (SpriteAnimator movement in sprite.SpriteAnimators)
            {
                string name = movement.GetMovementName();

                // The name is matched case-insensitively against either the movement type or the
                // movement name, and only the first match is changed.
                if (movement.movementType.ToLowerInvariant() == movementName.ToLowerInvariant() ||
                    name.ToLowerInvariant() == movementName.ToLowerInvariant())
                {
                    if (willDestroy)
                    {
                        // Removing from the list being enumerated is allowed only because the
                        // break right after it ends the loop before the next step.
                        sprite.SpriteAnimators.Remove(movement);
                        success = true;
                        break;
                    }
                    else
                    {
                        movement.active = active;
                        success = true;
                        break;
                    }
                }
            }

            // A missing movement throws only when activating; a deactivate or destroy request for
            // an absent movement is silently ignored.
            if(!success && active)
            {
                throw new ArgumentException("No movement named " + movementName + " found in " + spriteName + "'s sprite animators");
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event to check a true or false variable from a sprite and determine 
    /// if the current thread is to be halted or not.
    /// </summary>
    public class CheckBoolean : GameEvent
    {
        #region Variables

        private string spriteName;
        private string movementName;
        private string variableName;
        private System.Reflection.FieldInfo field;
        private System.Reflection.MethodInfo method;
        private readonly bool isSpriteField;

        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Constructor for an event used to check a specified sprite's 
        /// boolean variable. This will determine if the queue will break or not.
        /// </summary>
        /// <param name="spriteName">Name of the sprite to check</param>
        /// <param name="movementName">The Optional movement name to find (for example, AddIntervalVariable, etc.)</param>
        /// <param name="variableName">The name of the BOOLEAN variable to return (public ones only)</param>
        public CheckBoolean(EventQueue thisQueue, string spriteName, string movementName,
            string variableName) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.movementName = movementName;
            this.variableName = variableName;
            // An empty movement name means the variable is read from the sprite itself instead of
            // from one of its animators.
            this.isSpriteField = string.IsNullOrEmpty(movementName);
        }

        /// <summary>
        /// Activates the event, by getting the specified variable and determines whether
        /// the current thread should be halted.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite = thisQueue.GetSprite(spriteName);



            object parentObject = null;
            if (!isSpriteField)
            {
                foreach (SpriteAnimator property in sprite.SpriteAnimators)
                {
                    string name = property.GetMovementName().ToLowerInvariant();

                    if (name == movementName.ToLowerInvariant())
                    {
                        parentObject = property;
                        break;
                    }
                }
            }
            else
            {
                parentObject = sprite;
            }

            // If no animator matches, parentObject is null and CheckBooleanVariable throws on
            // sa.GetType().
            bool keepGoing = CheckBooleanVariable(parentObject);

            // stop the rest of the program if the event ended.
            if (!keepGoing)
            {
                // A false value skips the rest of the current scope; true lets the queue carry on.
                thisQueue.JumpToEndOfScope(thisQueue.CurrentEventNumber);
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }

        private bool CheckBooleanVariable(object sa)
        {
            Type saType = sa.GetType();
            // The field is looked up once and cached, so later calls assume the same runtime type.
            if (field == null)
            {
                field = saType.GetField(variableName);
            }

            if (field == null)
            {
                //maybe its a property?
                var prop = saType.GetProperty(variableName);
                // This throws if the name is neither a public field nor a public property, or if
                // the value is not a bool.
                var propertyValue = prop.GetValue(sa, null);
                return (bool)propertyValue;
            }

            var fieldValue = field.GetValue(sa);
            return (bool)fieldValue;
        }
    }

    /// <summary>
    /// Check a specified sprite animation's boolean method. This will determine if
    /// the queue will break or not.
    /// </summary>
    public class CheckBooleanFunction : GameEvent
    {
        #region Variables

        private string spriteName;
        private string movementName;
        private string functionName;
        private object[] parameterList;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        ///  Constructor for an event used to check a specified sprite animation's
        ///  boolean method. This will determine if the queue will break or not.
        /// </summary>
        /// <param name="spriteName">Name of the sprite to check</param>
        /// <param name="movementName">The animation movement name to find (for example, AddIntervalVariable, etc.)</param>
        /// <param name="functionName">The name of the BOOLEAN function to return (public ones only)</param>
        public CheckBooleanFunction(EventQueue thisQueue, string spriteName, string movementName,
            string functionName, object[] parameterList) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.movementName = movementName;
            this.functionName = functionName;
            this.parameterList = parameterList;
        }

        /// <summary>
        /// Creates the event, finds the boolean variable and determines
        /// whether the current thread should be halted or not.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite sprite = thisQueue.GetSprite(spriteName);
            // Finding no matching animator leaves keepGoing false, so the scope is skipped.
            bool keepGoing = false;
            foreach (SpriteAnimator movement in sprite.SpriteAnimators)
            {
                string name = movement.GetMovementName().ToLowerInvariant();

                if (name == movementName.ToLowerInvariant())
                {
                    Type movementType = movement.GetType();

                    // GetMethod by name alone throws when the method is overloaded, and gives null
                    // (so Invoke throws) when it does not exist.
                    var method = movementType.GetMethod(functionName);
                    keepGoing = (bool)method.Invoke(movement, parameterList);
                    break;
                }
            }

            // stop the rest of the program if the event ended.
            if (!keepGoing)
            {
                thisQueue.JumpToEndOfScope(thisQueue.CurrentEventNumber);
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Holds the parsed flag values that match and those that are excluded, plus the source text so
    /// that ToString shows it as written.
    /// </summary>
    public class FlagRange
    {
        public readonly int[] FlagValues;
        public readonly int[] ExcludeValues;
        private readonly string origText;

        public FlagRange(string origText, int[] flagValues, int[] excludeValues)
        {
            this.origText = origText;
            FlagValues = flagValues;
            ExcludeValues = excludeValues;
        }

        public override string ToString()
        {
            return origText;
        }
    }

    public class CheckFlagRegion : GameEvent
    {
        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        private readonly FlagRange flagRange;
        private readonly string key;
        private readonly string label;

        public CheckFlagRegion(EventQueue thisQueue, string key, FlagRange flagRange, string label) : base(thisQueue)
        {
            this.flagRange = flagRange;
            this.key = key;
            this.label = label;
        }

        public override void createEvent()
        {
            base.createEvent();

            // The flag is read through level.Flags, not gameFlags.
            var flagValue = level.Flags[key];
            var jump = false;

            if (flagRange.FlagValues.Length > 0)
            {
                foreach (int v in flagRange.FlagValues)
                {
                    // A zero or negative flag value matches any zero or negative listed value, so
                    // 0 and -1 count as the same "unset" state; e.g. flag -1 matches a listed 0.
                    if ((flagValue <= 0) && (v <= 0))
                    {
                        jump = true;
                    }
                    else if (flagValue == v)
                    {
                        jump = true;
                    }

                    if (jump)
                    {
                        // An exclude entry overrides a match on the same pass; the loop then moves
                        // on to the next FlagValues entry instead of stopping, so a later entry
                        // can still match.
                        foreach (int ex in flagRange.ExcludeValues)
                        {
                            if ((flagValue <= 0) && (ex <= 0))
                            {
                                jump = false;
                            }
                            else if (flagValue == ex)
                            {
                                jump = false;
                            }
                        }
                    }

                    if (jump)
                    {
                        break;
                    }
                }
            }
            else if (flagRange.ExcludeValues.Length > 0)
            {
                jump = true;
                foreach (int ex in flagRange.ExcludeValues)
                {
                    if ((flagValue <= 0) && (ex <= 0))
                    {
                        jump = false;
                    }
                    else if (flagValue == ex)
                    {
                        jump = false;
                    }
                }
            }

            // The label is taken when the flag is NOT in the range, so the lines that follow run
            // only for matching values.
            if (!jump)
            {
                thisQueue.JumpToLine(label);
            }

            // Here destroy runs before onFinish, the reverse of most events in this file; keep the
            // order unless the queue is known to accept both.
            destroy();
            onFinish(this, new EventFinishedArgs());
        }
    }

    /// <summary>
    /// Check flag event
    /// </summary>
    public class CheckFlag : GameEvent
    {
        #region Variables

        protected string label;
        protected int expectedValue;
        protected string key;
        protected bool checkIf;
        #endregion

        #region Public Variables
        public bool ZeroMeansAbsent { get; set; }
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <param name="checkIf">
        /// Means the difference between:
        /// if (flag == 0)
        /// END 
        /// 
        /// and 
        /// 
        /// if (flag == 0) END
        /// </param>
        public CheckFlag(EventQueue thisQueue, string key, int expectedValue, string label, bool checkIf) : base(thisQueue)
        {
            this.key = key;
            this.expectedValue = expectedValue;
            this.label = label;
            this.checkIf = checkIf;
        }

        public override void createEvent()
        {
            base.createEvent();

            // In the non-checkIf form the label is taken when the flag does NOT hold the expected
            // value, skipping the guarded block; an absent flag counts as a mismatch unless
            // ZeroMeansAbsent is set and expectedValue is zero or below.
            if (!checkIf)
            {
                bool containsFlag = level.CurrentPlayerInfo.gameFlags.ContainsKey(key);
                bool hasWrongValue = containsFlag &&
                    level.CurrentPlayerInfo.gameFlags[key] != expectedValue;
                bool alsoMatchesAbsentness = ZeroMeansAbsent &&
                                             expectedValue <= 0 && !containsFlag;

                if (!alsoMatchesAbsentness && (!containsFlag || hasWrongValue))
                {
                    thisQueue.JumpToLine(label);
                }
            }
            else
            {
                if (level.CurrentPlayerInfo.gameFlags.ContainsKey(key))
                {
                    if (level.CurrentPlayerInfo.gameFlags[key] == expectedValue)
                    {
                        thisQueue.JumpToLine(label);
                    }
                }
                else if (!level.CurrentPlayerInfo.gameFlags.ContainsKey(key) && expectedValue == 0)
                {
                    thisQueue.JumpToLine(label);
                }
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event class to check a certain flag value with a dictionary
    /// and jump to a specific 'label' in the event queue (similar
    /// to a switch statement in C#).
    /// </summary>
    public class SwitchFlagEvent : GameEvent
    {
        #region Variables

        private readonly string flag;
        private readonly Dictionary<int, string> lblList;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Constructor to make new instance of <see cref="SwitchFlagEvent"/>.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="flag">The flag to use.</param>
        /// <param name="lblList">The dictionary of labels 
        /// (int = flag expectation value, string = label name).</param>
        public SwitchFlagEvent(EventQueue thisQueue, string flag,
            Dictionary<int, string> lblList) : base(thisQueue)
        {
            this.flag = flag;
            this.lblList = lblList;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            int flagValue = level.Flags[flag];

            // if the flag value is -1, set the value to 0.
            if(flagValue == -1)
            {
                flagValue = 0;
            }

            // search through list to find a match
            if (lblList.ContainsKey(flagValue))
            {
                string label = lblList[flagValue];
                // A "continue" label, in any letter case, falls through to the next line the same
                // as a value with no entry.
                if (label.ToLowerInvariant() != "continue")
                {
                    thisQueue.JumpToLine(label);
                }
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event class to jump to a label if the gravity
    /// class of a sprite has hit bottom.
    /// </summary>
    public class CheckBottomEvent : GameEvent
    {
        #region Variables

        private readonly string sprite;
        private readonly string label;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Constructor for <see cref="CheckBottomEvent"/>. Will jump to a 
        /// event label if the sprite has hit bottom.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="sprite">Name of the sprite.</param>
        /// <param name="label">Name of the label to jump to.</param>
        public CheckBottomEvent(EventQueue thisQueue, string sprite, string label) : base(thisQueue)
        {
            this.sprite = sprite;
            this.label = label;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Gravity gravClass = thisQueue.GetSprite(sprite).MustGetAnimator<Gravity>();
            if (gravClass.BottomCollision)
            {
                thisQueue.JumpToLine(label);
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }

    }

    class CheckHappenedThisSession : GameEvent
    {
        #region Variables

        private string targetLabel, eventName;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <param name="thisQueue">The source event queue.</param>
        public CheckHappenedThisSession(EventQueue thisQueue, string eventName, string targetLabel) : base(thisQueue)
        {
            this.targetLabel = targetLabel;
            this.eventName = eventName;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            var hasHappened = GameInfo.ScreenManager.GameSession.IsEventPreviouslySeen(eventName);

            if (hasHappened)
            {
                thisQueue.JumpToLine(targetLabel);
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event class to check a flag and break the event queue
    /// if the flag is equal to a specific value.
    /// </summary>
    public class QuitOnFlagEvent : GameEvent
    {
        #region Variables

        protected int expectedValue;
        protected string key;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create a new instance of <see cref="QuitOnFlagEvent"/>.
        /// </summary>
        /// <param name="thisQueue">Source event queue.</param>
        /// <param name="key">The flag to use.</param>
        /// <param name="expectedValue">The value the flag should 
        /// have to skip ahead.</param>
        public QuitOnFlagEvent(EventQueue thisQueue, string key, int expectedValue)
            : base(thisQueue)
        {
            this.key = key;
            this.expectedValue = expectedValue;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            if (level.CurrentPlayerInfo.gameFlags.ContainsKey(key) &&
                level.CurrentPlayerInfo.gameFlags[key] == expectedValue)
            {
                // "zzzend" is the label this event jumps to when the flag equals expectedValue; a
                // missing flag never matches, even when expectedValue is 0.
                thisQueue.JumpToLine("zzzend");
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }

    }

    /// <summary>
    /// Event class to check a flag and continue the event queue
    /// if the flag is equal to a specific value.
    /// </summary>
    public class ContinueOnFlagEvent : GameEvent
    {
        #region Variables

        protected int expectedValue;
        protected string key;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create a new instance of <see cref="ContinueOnFlagEvent"/>.
        /// </summary>
        /// <param name="thisQueue">Source event queue.</param>
        /// <param name="key">The flag to use.</param>
        /// <param name="expectedValue">The value the flag should 
        /// have to continue.</param>
        public ContinueOnFlagEvent(EventQueue thisQueue, string key, int expectedValue)
            : base(thisQueue)
        {
            this.key = key;
            this.expectedValue = expectedValue;
        }

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            // This is the reverse of QuitOnFlagEvent: it jumps to "zzzend" unless the flag is
            // present and equal, so a missing flag always stops here.
            if (!level.CurrentPlayerInfo.gameFlags.ContainsKey(key))
            {
                thisQueue.JumpToLine("zzzend");
            }
            else if (level.CurrentPlayerInfo.gameFlags[key] != expectedValue)
            {
                thisQueue.JumpToLine("zzzend");
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }

    }

    /// <summary>
    /// Event class to check if hero is carrying a certain gunner
    /// or not
    /// </summary>
    public class CheckGunnerHeld : GameEvent
    {
        #region Variables

        private readonly string gunnerName;
        private readonly string label;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create a new instance of <see cref="CheckGunnerHeld"/>.
        /// </summary>
        /// <param name="eq">Source event queue.</param>
        /// <param name="gunnerName">The gunner to check if held.</param>
        /// <param name="label">The label to jump to if the gunner is being held.</param>
        public CheckGunnerHeld(EventQueue eq, string gunnerName, string label) : base(eq)
        {
            this.gunnerName = gunnerName;
            this.label = label;
        }

        /// <summary>
        /// Create the event
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            Sprite gunnerSpr = thisQueue.GetSprite(gunnerName);

            // The carried sprite is compared by reference with the named sprite, so it must be the
            // same instance that the queue returns for gunnerName.
            if (level.heroMove.IsCarryingGunner() && level.heroMove.CarryingSprite == gunnerSpr)
            {
                thisQueue.JumpToLine(label);
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }

    }

    /// <summary>
    /// Event class to check what gunner is active.
    /// </summary>
    public class CheckGunner : GameEvent
    {
        #region Variables

        string[] labels;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create a new instance of <see cref="CheckGunner"/>.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="labels">The list of labels to jump to depending on which
        /// gunner is the active gunner.</param>
        public CheckGunner(EventQueue thisQueue, string[] labels) : base(thisQueue)
        {
            this.labels = labels;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            // The labels array is indexed by a fixed gunner order: Mechanic, Alphonse, Spiderguy,
            // Kernelle. Any other name, or no active gunner, falls through with no jump.
            switch (level.activeGunnerName)
            {
                case "Mechanic":
                    thisQueue.JumpToLine(labels[0]);
                    break;

                case "Alphonse":
                    thisQueue.JumpToLine(labels[1]);
                    break;

                case "Spiderguy":
                    thisQueue.JumpToLine(labels[2]);
                    break;

                case "Kernelle":
                    thisQueue.JumpToLine(labels[3]);
                    break;
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event class to check if mouse input is detected,
    /// if no, jump to a label.
    /// </summary>
    public class CheckMouseInput : GameEvent
    {
        #region Variables

        protected string label;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create a new instance of <see cref="CheckMouseInput"/>.
        /// </summary>
        /// <param name="thisQueue">The source event queue.</param>
        /// <param name="label">The label to jump to if 
        /// mouse control is not detected.</param>
        public CheckMouseInput(EventQueue thisQueue, string label) : base(thisQueue)
        {
            this.label = label;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            if (!Input.mouseControl)
            {
                thisQueue.JumpToLine(label);
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// Event class to check if the hero is at a specific 
    /// coordinate or box.
    /// </summary>
    public class CheckWithin : GameEvent
    {
        #region Variables

        private readonly PositionExpression x;
        private readonly PositionExpression y;
        private readonly PositionExpression maxX;
        private readonly PositionExpression maxY;
        private readonly string spriteName, label;
        private readonly bool mustStand;
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;
        #endregion

        /// <summary>
        /// Create an event instance to check hero
        /// position. Jumps to a specified label
        /// if hero is within coordinates
        /// </summary>
        /// <param name="label">The label name</param>
        /// <param name="x">The top left corner x position</param>
        /// <param name="y">The top left corner y position</param>
        /// <param name="maxX">The maxmium x position</param>
        /// <param name="maxY">The maximum y position</param>
        public CheckWithin(EventQueue thisQueue, string spriteName, PositionExpression x, PositionExpression y,
            PositionExpression maxX, PositionExpression maxY, string label, bool mustStand = false) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.x = x;
            this.y = y;
            this.maxX = maxX;
            this.maxY = maxY;  
            this.label = label;
            this.mustStand = mustStand;
        }

        /// <summary>
        /// Checks the sprite's position. Jumps to the specified label
        /// if the sprite is within the coordinates
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();

            int left = EvaluatePosition(x);
            int top = EvaluatePosition(y);
            int right = EvaluatePosition(maxX);
            int bottom = EvaluatePosition(maxY);
            // Width and height come from the max minus the min, e.g. x 100..160 gives width 60; if
            // max is less than min the rectangle has a negative size.
            Rectangle area = new Rectangle(left, top, right - left, bottom - top);

            Sprite sprite = thisQueue.GetSprite(spriteName);
            var gravClass = sprite.TryGetAnimator<Gravity>();
            // A sprite with no Gravity animator never counts as standing, so with mustStand it can
            // never take the jump.
            var standing = gravClass.HasValue && gravClass.Value.CheckBottom(null);
            // When mustStand is false the standing result is still computed but has no effect.
            bool proceed = !mustStand || standing;
            
            if(proceed && sprite.CollidesWith(area))
            {
                thisQueue.JumpToLine(label);
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    public class CheckSpriteBetweenCoords : GameEvent
    {
        #region Variables

        private readonly string spriteName;
        private readonly string label;
        private readonly PositionExpression ex0;
        private readonly PositionExpression ey0;
        private readonly PositionExpression ex1;
        private readonly PositionExpression ey1;
        #endregion

        #region Public Variables
        public bool MustStand { get; set; }
        #endregion

        #region Public Events
        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override event EventFinishedHandler onFinish;


        #endregion


        /// <summary>
        /// Create an event instance to check a sprite's
        /// position. Jumps to a specified label
        /// if the sprite is not within the coordinates
        /// </summary>
        /// <param name="label">The label name</param>
        /// <param name="exprs">The top left x, top left y, maximum x and maximum y positions</param>
        public CheckSpriteBetweenCoords(EventQueue thisQueue, string spriteName, string label,
            PositionExpression[] exprs
            ) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.label = label;
            ex0 = exprs[0];
            ey0 = exprs[1];
            ex1 = exprs[2];
            ey1 = exprs[3];
        }

        



        /// <summary>
        /// Checks the sprite's position. Jumps to the specified label
        /// if the sprite is not within the coordinates
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();
            int x0 = EvaluatePosition(ex0);
            int x1 = EvaluatePosition(ex1);
            int y0 = EvaluatePosition(ey0);
            int y1 = EvaluatePosition(ey1);
            // The four expressions arrive in the order top-left x, top-left y, max x, max y,
            // matching the constructor's exprs[0..3].
            Rectangle area = new Rectangle(x0, y0, x1 - x0, y1 - y0);

            Sprite sprite = thisQueue.GetSprite(spriteName);
            // Standing defaults to true so that only MustStand can rule out the jump on that
            // ground.
            bool standing = true;
            if(MustStand)
            {
                var gravClass = sprite.TryGetAnimator<Gravity>();
                standing = gravClass.HasValue && gravClass.Value.CheckBottom(null);
            }
            
            bool shouldJump = standing && sprite.CollidesWith(area);

            // This is the reverse of CheckWithin: the label is taken when the sprite is outside
            // the area, or is not standing while MustStand is set.
            if (!shouldJump)
            {
                thisQueue.JumpToLine(label);
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

}
