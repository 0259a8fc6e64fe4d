#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Linq;
using GamedevUtility;


#endregion

namespace Owlboy
{
    public class Sprite: SpriteBase, ICameraTarget
    {
        /// <summary>
        /// Whether this sprite is active.
        /// </summary>
        public bool Active = true;

        protected Rectangle realDestRect;

        public List<Owlboy.ScreenManagement.Animators.SpriteAnimator> SpriteAnimators = new List<Owlboy.ScreenManagement.Animators.SpriteAnimator>();

        /// <summary>
        /// Sets whether we should update this sprite even if it's supposed to be offscreen.
        /// </summary>
        public bool UpdateOffscreen = false;

        /// <summary>
        /// Sets whether this sprite has been updated.
        /// </summary>
        public bool HasBeenUpdated = false;

        public int EarlierY = 0;

        public int EarliestY = 0;

        public int EarlierX = 0;

        public int EarliestX = 0;

        private bool visible = true;

        private float m_angle = 0;
        
        private Vector2 m_origin = new Vector2(0, 0);

        protected SpriteEffects m_flipped = SpriteEffects.None;
        
        private bool shouldDelete = false;

        private Vector2 precisePos = new Vector2(0, 0);
        
        protected Rectangle destRect = new Rectangle(0, 0, 0, 0);
        
        public int offsetX = 0;
        
        public int offsetY = 0;
        
        protected Color _drawingColor = Color.White;
        
        private Color m_tint = Color.White;
        
        private float alpha = 1.0f; //Alpha percentage.

        //We cache the alpha value as a byte so we don't have to keep re-calculating.
        protected byte m_alphaAsByte = byte.MaxValue;

        private List<ISpriteWatcher> watchers = new List<ISpriteWatcher>();

        private SpriteList m_layer = null;
        
        public double EndSeconds = -1f;
        
        private string m_spriteID;
        
        private int hashCode;

        private List<SortedList<string, Sprite>> subscribedLists;
        
        /// <summary>
        /// Used for setting and transfering data from/into this sprite instance.
        /// </summary>
        private Dictionary<string, string> alterableStrings = null;

        
        /// <summary>
        /// Used for setting and transfering data to and from this sprite instance, though all values are integers.
        /// </summary>
        private Dictionary<string, int> alterableValues = null;

        /// <summary>
        /// Whether this sprite can be talked to.
        /// </summary>
        public bool canTalk = true;

        public bool TalkOffMap = true;

        /// <summary>
        /// A list of sprites this sprite 'owns'. Linked sprites follow this sprite's visibility, alpha and destruction.
        /// </summary>
        private List<Sprite> linkedSprites;

        private int m_zOrder = 0;
        public int zOrder
        {
            get { return m_zOrder; }
            set
            {
                // Only a finalized, sorted layer is asked to re-sort, and this happens before
                // m_zOrder changes. This lets the layer still see the old order while it moves the
                // sprite.
                if (m_zOrder != value && Layer != null && Layer.sortList && Layer.finalized) //Did the value change, and is this sprite part of a sorted, and finalized, layer?
                {
                    Layer.UpdateZOrder(this, value);
                }
                m_zOrder = value;
            }
        }

        public List<Rectangle> definedRectangles;

        /// <summary>
        /// This is the current collision rectangle area of the Sprite.
        /// </summary>
        public Rectangle collisionRect = Rectangle.Empty;

        /// <summary>
        /// This is the set collision area of the sprite rectangle proportionate to the Source Rectangle of its graphics.
        /// </summary>
        public Rectangle collisionDefinition = Rectangle.Empty;

        public bool ObstacleEnabled;

		
        /// <summary>
        /// Sets the first obstacle rectangle from the given rectangle.
        /// </summary>
        public void SetObstacleRect(Rectangle rect)
        {
            SetObstacleRect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Use to set a platform that a player can jump through from below.
        /// </summary>
        public bool IsPlatform = false;

        /// <summary>
        /// Use this to have the sprite appear in front of the Current LayerPriority instead of behind.
        /// </summary>
        public bool SendToFront = false;
        
        /// <summary>
        /// This is an array of rectangles denoting what areas this particular sprite has collision in drawing space (so the character can collide with the rectangle part of his graphics, for instance).
        /// This is useful if the sprite is large and those bits of the sprite that move the character around the map aren't rectangular in nature (say you have a 128x128 sprite that is triangle shaped,
        /// you can make two obstacles in the right shape and anything inside those exact rectangles will interact with the character.
        /// </summary>
        public Rectangle[] ObstacleCollisionList = null;
        public SpriteRenderer SpriteRenderer { get; set; }

        /// <summary>
        /// Replaces the obstacle rectangles with a copy of the given rectangles.
        /// </summary>
        public void SetObstacleRects(params Rectangle[] rects)
        {
            ObstacleCollisionList = rects.ToArray();
        }

        /// <summary>
        /// Sets the first obstacle rectangle of this sprite, creating the obstacle list if needed.
        /// </summary>
        public void SetObstacleRect(int x, int y, int width, int height)
        {
            if (ObstacleCollisionList == null)
            {
                ObstacleCollisionList = new Rectangle[1];
            }

            ObstacleCollisionList[0] = new Rectangle(x, y, width, height);
        }

        public void PlaceOnTopOf(Rectangle rect)
        {
            // This steps up one pixel at a time until the collision rectangle clears the given
            // rectangle. It never ends if the collision rectangle does not move with Y.
            while (collisionRect.Intersects(rect))
            {
                Y--;
            }
        }

        /// <summary>
        /// Returns whether the sprite is marked to be deleted.
        /// </summary>
        public bool ShouldDelete()
        {
            return shouldDelete;
        }

        /// <summary>
        /// Returns the realDestRect of the sprite.
        /// </summary>
        public Rectangle RealDestRect
        {
            get { return realDestRect; }
            set { }
        }

        /// <summary>
        /// Sets the Layer of the Sprite, but doesn't update any value in its level - this modifies the SpriteList Layer value only.
        /// </summary>
        public void UnsafeSetLayer(SpriteList layer)
        {
            m_layer = layer;
        }
        
        /// <summary>
        /// This returns what layer of the game this sprite is on.
        /// </summary>
        /// <remarks>Setting it removes the sprite from its old layer and adds it to the new one.</remarks>
        public SpriteList Layer 
        {
            get
            {
                return m_layer;
            }
            set
            {
                // Assigning the same layer again does nothing. The old layer is left before the
                // new one is joined, so the sprite is never in two layers. Assigning null throws
                // at AddSprite after the sprite has already been removed from the old layer.
                if (m_layer != value)
                {
                    if (m_layer != null)
                    {
                        var layer = m_layer; //This structure is a bit wonky, but it's so we can set a breakpoint.
                        layer.RemoveSprite(this);
                    }

                    var newLayer = value; //This structure is a bit wonky, but it's so we can set a breakpoint.
                    newLayer.AddSprite(this);

                    m_layer = newLayer;
                }
            }
        }

        public bool UseEffect
        {
            get
            {
                return SpriteRenderer != null && SpriteRenderer.shader != null && SpriteRenderer.shader.Active;
            }
            set
            {
                SpriteRenderer.SetUseEffect(value);
            }
        }

        /// <summary>
        /// Creates an obstacle list holding a single empty rectangle.
        /// </summary>
        public void CreateObstacleList()
        {
            ObstacleCollisionList = new Rectangle[1];
        }

        /// <summary>
        /// The ID of the sprite. Setting it also updates the sprite's hash code.
        /// </summary>
        public string spriteID
        {
            get { return m_spriteID; }
            set
            {
                m_spriteID = value;
                // The hash code is kept only in step with spriteID. Before an ID is set, it stays
                // 0.
                hashCode = m_spriteID.GetHashCode();
            }
        }

        /// <summary>
        /// Gets or sets the angle of the sprite, recalculating the destination rectangle.
        /// </summary>
        public float angle 
        {
            get
            {
                return m_angle;
            }
            set
            {
                m_angle = value;
                RecalculateDestinationRect();
            }
        }
        
        /// <summary>
        /// Used to set the angle without calling recalculate destination rect.
        /// </summary>
        public void UnsafeSetAngle(float newAngle)
        {
            m_angle = newAngle;
        }

        /// <summary>
        /// Adds a 'watcher' which means that the given watcher implements an observer pattern, in which whenever the Sprite
        /// moves, it calls it's watchers, who let them know that they're moving too.
        /// </summary>
        public void AddWatcher(ISpriteWatcher watcher)
        {
            if (watchers == null)
            {
                watchers = new List<ISpriteWatcher>();
            }
            //If the Sprite doesn't already have this watcher yet, add it.
            if (!watchers.Contains(watcher))
            {
                watchers.Add(watcher);
            }
        }

        /// <summary>
        /// Removes a previously added ISpriteWatcher instance from this Sprite's watchers.
        /// </summary>
        public void RemoveWatcher(ISpriteWatcher watcher)
        {
            watchers.Remove(watcher);
        }

        /// <summary>
        /// Remembers a list of sprites this sprite is part of, so it can be removed from it later.
        /// </summary>
        /// <param name="newList">The list of sprites to subscribe to.</param>
        public void addListSubscription(SortedList<string, Sprite> newList)
        {
            if (subscribedLists == null)
            {
                subscribedLists = new List<SortedList<string, Sprite>>();
            }
            subscribedLists.Add(newList);
        }

        /// <summary>
        /// Adds a sprite to the list of linked sprites. This means the sprite will be dependent on this one, but this one won't be dependent on the other.
        /// </summary>
        /// <param name="s">The sprite to link to this one.</param>
        public void addLinkedSprite(Sprite s)
        {
            if (linkedSprites == null)
            {
                linkedSprites = new List<Sprite>();
            }

            linkedSprites.Add(s);
        }

        /// <summary>
        /// Sets the visibility status of the sprite.
        /// </summary>
        public bool Visible {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                if (linkedSprites != null)
                {
                    foreach (Sprite sp in linkedSprites)
                    {
                        sp.Visible = visible;
                    }
                }
            }
        }
        
        public List<Sprite> GetLinkedSprites()
        {
            return linkedSprites;
        }

        /// <summary>
        /// This method adds this sprite to the level's enemy list.
        /// </summary>
        /// <param name="level">The game Level to add this object to.</param>
        public void AddToEnemyList(Level level)
        {
            // The sprite is passed only as a TextureSprite. For any other subclass the level
            // receives null.
            level.AddToEnemyList((object) this as TextureSprite);
        }

        /// <summary>
        /// This method adds a sprite to the game as an NPC.
        /// </summary>
        /// <param name="level">The Level to add the sprite to.</param>
        public void AddToNPCList(Level level)
        {
            level.AddToNpcList((object)this as TextureSprite);
        }
        
        /// <summary>
        /// This method adds a sprite to the game as an Obstacle.
        /// </summary>
        /// <param name="level">The Level to add the sprite to.</param>
        public void AddToObstacleList(Level level)
        {
            level.AddToObstacleList((object) this as TextureSprite);
        }

        /// <summary>
        /// This method adds the sprite to the level's bullet list.
        /// </summary>
        /// <param name="level">The Level to add the sprite to.</param>
        public void AddToBulletList(Level level)
        {
            level.AddToBulletList((object) this as TextureSprite);
        }

        /// <summary>
        /// This method adds the sprite to the level's pickup list.
        /// </summary>
        /// <param name="level">The Level to add the sprite to.</param>
        public void AddToPickupList(Level level)
        {
            level.AddToPickupList((object) this as TextureSprite);
        }

        /// <summary>
        /// This function checks whether this sprite is inside the view of the current camera.
        /// </summary>
        /// <param name="level">The Level whose camera is checked.</param>
        public bool IsInsideView(Level level)
        {
            return level.cam.IsInCurrentView(RealDestRect);
        }
        /// <summary>
        /// This function checks whether this sprite is inside the view of the given camera.
        /// </summary>
        /// <param name="cam">The camera to check against.</param>
        public bool IsInsideView(CameraMovement cam)
        {
            return cam.IsInCurrentView(RealDestRect);
        }

        /// <summary>
        /// Returns a string that is unique to this sprite in the form mapname-spriteid.
        /// </summary>
        /// <returns>String with the world name + "-" + spriteID</returns>
        public string GetMapQualifiedName()
        {
            return GameInfo.levelName + "-" + spriteID;
        }

        /// <summary>
        /// This marks the sprite to be deleted. Also destroys linked sprites and tells the sprite's watchers to forget about this sprite.
        /// </summary>
        public void destroy()
        {
            //We don't need to destroy it twice.
            if (shouldDelete == true)
                return;

            //If the sprite is linked to other sprites, destroy those too.
            if (linkedSprites != null)
            {
                // Linked sprites are destroyed first, while watchers are still attached to this
                // sprite.
                foreach (Sprite sp in linkedSprites)
                {
                    sp.destroy();
                }
            }
            foreach (ISpriteWatcher watcher in watchers)
            {
                watcher.DeleteSprite(this);
            }
            watchers.Clear();

            if (SpriteRenderer != null)
            {
                SpriteRenderer.unloadContent();
            }

            // The flag is set before animators get OnDestroy, so any animator that checks
            // ShouldDelete during the callback sees the sprite as deleted.
            shouldDelete = true;

            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                sa.OnDestroy(this);
            }

            // The destroy event is started only when "eventOnDestroy" holds a non-empty value and
            // there is at least one animator. It always runs on the first animator.
            if (alterableStrings != null && alterableStrings.Count > 0)
            {
                var eventOnDestroy = GamedevUtility.Option.GetMaybe(alterableStrings, "eventOnDestroy");

                if (eventOnDestroy.HasValue && !string.IsNullOrEmpty(eventOnDestroy.Value))
                {
                    var firstAnimator = SpriteAnimators.FirstOrDefault();

                    if (firstAnimator != null)
                    {
                        firstAnimator.StartEvent(alterableStrings["eventOnDestroy"]);
                    }
                }
            }

        }

        /// <summary>
        /// Marks the sprite to not be deleted, and sets its active state to true.
        /// </summary>
        public void Recover()
        {
            // Only the flags are reset. Linked sprites, watchers and the renderer content cleared
            // by destroy are not restored.
            shouldDelete = false;
            Active = true;
        }
		
		/// <summary>
		/// Sets the definition of the collision box for the sprite; also sets the width and height of the collision.
		/// </summary>
		/// <param name="x">The x coordinate of the collision definition</param>
		/// <param name="y">The y coordinate of the collision definition</param>
		/// <param name="width">The width of the collision definition</param>
		/// <param name="height">The height of the collision definition</param>
		public void SetCollisionDefinition(int x, int y, int width, int height)
		{
			SetCollisionDefinition(new Rectangle(x, y, width, height));
		}

        /// <summary>
        /// Sets the rectangle needed for defining the size of a sprite - includes length and width, not just x/y values.
        /// </summary>
        public void SetCollisionDefinition(Rectangle collisionDef)
        {
            collisionDefinition = collisionDef;
            // The position is read from DestinationRect, so the collision rectangle follows the
            // sprite only while collisionDefinition stays set.
            collisionRect.Y = DestinationRect.Y + collisionDefinition.Y;
            collisionRect.X = DestinationRect.X + collisionDefinition.X;
            collisionRect.Width = collisionDefinition.Width;
            collisionRect.Height = collisionDefinition.Height;
        }

        /// <summary>
        /// Removes this sprite from all subscribed lists.
        /// </summary>
        public void RemoveFromLists()
        {
            // Entries are removed by spriteID. A sprite without an ID cannot be removed from the
            // lists.
            if (spriteID != null && subscribedLists != null)
            {
                foreach (SortedList<string, Sprite> list in subscribedLists)
                {
                    if (list.ContainsKey(spriteID))
                    {
                        list.Remove(spriteID);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all watchers of this Sprite.
        /// </summary>
        public void RemoveAllWatchers()
        {
            foreach (ISpriteWatcher watcher in watchers)
            {
                watcher.DeleteSprite(this);
            }
            watchers.Clear();
        }

        /// <summary>
        /// Sets the time at which the sprite ends, counted in seconds from now. Set to -1 to stop timer.
        /// </summary>
        /// <param name="seconds">The number of seconds to let elapse before the sprite ends.</param>
        public void SetTimeout(SpriteHandler spriteHandler, double seconds)
        {
            if (seconds < 0)
            {
                EndSeconds = -1;
                return;
            }
            // The end time is absolute, measured on the handler's elapsed clock. Any negative
            // value turns the timer off.
            EndSeconds = spriteHandler.CurrentElapsedTime + seconds;
        }

        public void AddToLayer(Level level)
        {
            Layer = level.spriteLayer;
        }

        public void AddToLayer(Level level, string layer)
        {
            Layer = level.layerDictionary[layer];
        }

        public void AddToLayer(SpriteList layer)
        {
            Layer = layer;
        }

        public void AddLayerAndAnimators(SpriteList layer, params SpriteAnimator[] animatorList)
        {
            Layer = layer;
            for(var i =0; i < animatorList.Length; i++)
            {
                AddAnimator(animatorList[i]);
            }
        }

        /// <summary>
        /// Adds one or more animators to the list of SpriteAnimators this sprite has.
        /// </summary>
        /// <param name="sa">Any number of sprite animators to add.</param>
        public void AddAnimators(params SpriteAnimator[] sa)
        {
            SpriteAnimators.AddRange(sa);
        }

        /// <summary>
        /// Adds a sprite animator to the list of animators, IF AND ONLY IF there is not another of the same type on the sprite.
        /// </summary>
        /// <param name="sa"></param>
        public void AddUniqueAnimator(SpriteAnimator sa)
        {
            bool containsType = false;

            Type typeOfSa = sa.GetType();

            // Types are compared exactly, so a subclass of an animator that is already present
            // still gets added.
            foreach (SpriteAnimator animator in SpriteAnimators)
            {
                if (animator.GetType() == typeOfSa)
                {
                    containsType = true; 
                }
            }

            if (!containsType) { SpriteAnimators.Add(sa); }
        }

        /// <summary>
        /// Adds a SpriteAnimator to the list of animators this sprite has. By far the most commonly used method to add a single Animator to a sprite.
        /// </summary>
        /// <param name="sa">The sprite animator to add to this sprite.</param>
        /// <returns>The sprite animator.</returns>
        public SpriteAnimator AddAnimator(SpriteAnimator sa)
        {
            SpriteAnimators.Add(sa);
            return sa;
        }

        /// <summary>
        /// Gets the first animator of type T, throwing if there is none.
        /// </summary>
        /// <returns>The sprite animator as the type, T</returns>
        public T MustGetAnimator<T>()
            where T : class
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                if (sa is T == true)
                {
                    return sa as T;
                }
            }

            throw new ArgumentException("SpriteAnimator of type" + typeof(T).ToString() + " not found.");
        }

    
        /// <summary>
        /// Gets the first animator of type T, if there is one.
        /// </summary>
        /// <returns>The sprite animator as the type, T, wrapped in an Option</returns>
        public Option<T> TryGetAnimator<T>() where T : class
        { 
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                if (sa is T == true)
                {
                    return (Option<T>) (sa as T);
                }
            }

            return (Option<T>)default(T);
        }

        public bool HasAnimator<T>()
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                if (sa is T == true)
                {
                    return true;
                }
            }

            return false;
        }

        public bool RemoveAnimator<T>()
        {
           // Only exact type matches are removed. Animators derived from T stay, unlike
           // HasAnimator<T>, which also matches subclasses.
           return SpriteAnimators.RemoveAll((sa) => sa.GetType() == typeof(T)) > 0;
        }


        /// <summary>
        /// Gets the SpriteAnimator a sprite has, of a certain type.
        /// </summary>
        /// <typeparam name="T">The type of sprite animator you want to reference.</typeparam>
        public T GetAnimator<T>() where T : SpriteAnimator
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                var result = sa as T;

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the SpriteAnimator a sprite has.
        /// </summary>
        /// <param name="str">The name of the movement it is linked to, i.e. LiquidMovement.</param>
        public SpriteAnimator GetAnimator(string str)
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                string movementName = sa.GetMovementName();
                if (movementName.ToUpperInvariant() == str.ToUpperInvariant())
                {
                    return sa;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the SpriteAnimator whose type, or one of whose base types, has the given name.
        /// </summary>
        /// <param name="str">The type name to look for.</param>
        public SpriteAnimator GetDerivingAnimator(string str)
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                Type type = sa.GetType();
                if (type.Name == str)
                {
                    return sa;
                }

                // The base-type chain is walked so that a name can match any ancestor, up to
                // object.
                type = type.BaseType;

                while (type != null)
                {
                    if (type.Name == str)
                    {
                        return sa;
                    }
                    type = type.BaseType;
                }
                
            }
            return null;
        }

        /// <summary>
        /// Tells whether a sprite has a given animator.
        /// </summary>
        /// <param name="str">The name of the movement it is linked to, i.e. LiquidMovement.</param>
        public bool HasAnimator(string str)
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                string movementName = sa.GetMovementName();
                if (movementName.ToUpperInvariant() == str.ToUpperInvariant())
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the SpriteAnimator a sprite has.
        /// </summary>
        /// <param name="str">The movementType it is linked to, i.e. Liquid.</param>
        [Obsolete]
        public SpriteAnimator GetAnimatorByType(string str)
        {
            foreach (SpriteAnimator sa in SpriteAnimators)
            {
                if (sa.movementType.ToUpperInvariant() == str.ToUpperInvariant())
                {
                    return sa;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns if this sprite's collision rectangle intersects with the rectangle given.
        /// </summary>
        /// <param name="rect">The rectangle that might or might not intersect with the collision rectangle.</param>
        public bool Intersects(Rectangle rect)
        {
            return collisionRect.Intersects(rect);
        }

        public bool CollidesWith(Rectangle rect)
        {
            return collisionRect.Intersects(rect);
        }

        public bool CollidesWith(Vector2 v)
        {
            return collisionRect.Contains((int)v.X, (int)v.Y);
        }

        public bool CollidesWith(Point v)
        {
            return collisionRect.Contains(v.X, v.Y);
        }

        /// <summary>
        /// Returns if this sprite's collision rectangle intersects with any of the passed rectangles.
        /// </summary>
        /// <param name="rects">The rectangles to check a collision on.</param>
        public bool CollidesWith(params Rectangle[] rects)
        {
            foreach (Rectangle rect in rects)
            {
                if (rect.Intersects(collisionRect))
                {
                    return true;
                }
            }
            return false;
        }

        public bool CollidesWith(Sprite other)
        {
            return collisionRect.Intersects(other.collisionRect);
        }

        public bool CollidesWith(params Sprite[] others)
        {
            return others.Any(other => other.CollidesWith(this));
        }

        public bool CollidesWith(IEnumerable<Sprite> others)
        {
            return others.Any(other => other.CollidesWith(this));
        }

        /// <summary>
        /// Free-form string values attached to this sprite, created on first use.
        /// </summary>
        public Dictionary<string, string> AlterableStrings
        {
            set
            {
                alterableStrings = value;
            }
            get
            {
                if (alterableStrings == null)
                {
                    alterableStrings = new Dictionary<string, string>();
                }
                return alterableStrings;
            }
        }

        /// <summary>
        /// Free-form integer values attached to this sprite, created on first use.
        /// </summary>
        public Dictionary<string, int> AlterableValues
        {
            set
            {
                alterableValues = value;
            }
            get
            {
                if (alterableValues == null)
                {
                    alterableValues = new Dictionary<string, int>();
                }
                return alterableValues;
            }
        }

        /// <summary>
        /// Recalculates the correct drawing location of the sprite.
        /// </summary>
        /// <remarks>Called whenever destRect, origin, angle, or flipped is modified.</remarks>
        public virtual void RecalculateDestinationRect()
        {
            var pixelFactor = SpriteRenderer as TextureSpriteRenderer;

            // The origin is given in source-texture pixels, so it is scaled by the ratio of
            // destination size to source size. With a 16-pixel-wide source drawn 32 wide, an
            // origin X of 8 becomes 16. Math.Max(1, ...) avoids a divide by zero when the source
            // rectangle is empty.
            Vector2 scaledOrigin = (pixelFactor != null) ?
                new Vector2(
                    this.origin.X * this.DestinationRect.Width / Math.Max(1, pixelFactor.SourceRect.Width),
                    this.origin.Y * this.DestinationRect.Height / Math.Max(1, pixelFactor.SourceRect.Height)) :
                    this.origin;


            // When the sprite is flipped horizontally, the origin is mirrored across the
            // destination width. A width of 32 with an origin X of 10 becomes 22, so the sprite
            // flips about the same point on its graphic.
            if (this.flipped == SpriteEffects.FlipHorizontally)
            {
                scaledOrigin.X = DestinationRect.Width - (int)scaledOrigin.X;
            }

            // At angle zero no matrix is built. The drawn rectangle is the destination rectangle
            // moved back by the origin. For example, a destination of (100, 50, 32, 32) with a
            // scaled origin of (16, 16) gives (84, 34, 32, 32).
            if (angle == 0)
            {
                realDestRect = new Rectangle(DestinationRect.X - (int)scaledOrigin.X,
                                             DestinationRect.Y - (int)scaledOrigin.Y,
                                             DestinationRect.Width, DestinationRect.Height);
                return;
            }

            // Rotation happens about the scaled origin: shift the origin to (0,0), rotate, shift
            // back, then move to (X, Y). The bounding box of the rotated rectangle is taken in
            // world space and then offset by the origin, the same as the unrotated branch does.
            Matrix matrix = Matrix.CreateTranslation(new Vector3(-scaledOrigin, 0.0f)) *
                Matrix.CreateRotationZ(angle) *
                Matrix.CreateTranslation(new Vector3(scaledOrigin, 0.0f)) *
                Matrix.CreateTranslation(new Vector3(new Vector2(X, Y), 0.0f));

            var dest = Collisions.CalculateBoundingRectangle(new Rectangle(0, 0, DestinationRect.Width, DestinationRect.Height),
                                                                       matrix);

            dest.X -= (int)scaledOrigin.X;
            dest.Y -= (int)scaledOrigin.Y;

            realDestRect = dest;
        }
        
        /// <summary>
        /// Sets the X of the sprite in it's destination rectangle without calling recalculatedestinationrectangle.
        /// </summary>
        public int X
        {
            get { return DestinationRect.X; }
            set
            {
                // realDestRect is shifted by the change in X instead of being recalculated, so a
                // move costs no matrix work. This works because translation does not change the
                // rotated bounding box, only its place. The delta has to be taken before
                // destRect.X is overwritten.
                realDestRect.X += value - DestinationRect.X;
                precisePos.X = value;
                destRect.X = value;
                // The collision rectangle always sits at the destination position plus
                // collisionDefinition's offset, with the definition's size. Every position setter
                // rebuilds it the same way, so CenterX, CenterY and the collision checks follow
                // the sprite.
                collisionRect.Y = DestinationRect.Y + collisionDefinition.Y;
                collisionRect.X = DestinationRect.X + collisionDefinition.X;
                collisionRect.Width = collisionDefinition.Width;
                collisionRect.Height = collisionDefinition.Height;
                foreach (ISpriteWatcher watcher in watchers)
                {
                    watcher.RegisterMovement(this);
                }
            }
        }

        public float PreciseX
        {
            get { return precisePos.X; }
            set
            {
                // X is set first, which stores the truncated value in precisePos. The fractional
                // value is written back afterwards, so sub-pixel movement builds up across frames.
                // Watchers are notified twice: once by X and once here.
                this.X = (int)(value);
                precisePos.X = value;
                foreach (ISpriteWatcher watcher in watchers)
                {
                    watcher.RegisterMovement(this);
                }
            }
        }

        public float PreciseY
        {
            get { return precisePos.Y; }
            set
            {
                // Y is set before precisePos.Y for the same reason as PreciseX. Reversing the
                // order would throw away the fractional part.
                this.Y = (int)(value);
                precisePos.Y = value;
                foreach (ISpriteWatcher watcher in watchers)
                {
                    watcher.RegisterMovement(this);
                }
            }
        }

        /// <summary>
        /// Sets the full integer Y position of the sprite and notifies its watchers.
        /// </summary>
        public int Y
        {
            get { return DestinationRect.Y; }
            set
            {
                // Same delta-shift of realDestRect as in X. The delta must be read before
                // destRect.Y changes.
                realDestRect.Y += value - DestinationRect.Y;
                precisePos.Y = value;
                destRect.Y = value;
                collisionRect.Y = DestinationRect.Y + collisionDefinition.Y;
                collisionRect.X = DestinationRect.X + collisionDefinition.X;
                collisionRect.Width = collisionDefinition.Width;
                collisionRect.Height = collisionDefinition.Height;
                foreach (ISpriteWatcher watcher in watchers)
                {
                    watcher.RegisterMovement(this);
                }
            }
        }

        /// <summary>
        /// Sets the position of the sprite explicitly.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            precisePos = new Vector2(x, y);
            // The deltas use the old DestinationRect, so both must be applied before destRect is
            // updated.
            realDestRect.X += x - DestinationRect.X;
            realDestRect.Y += y - DestinationRect.Y;
            destRect.X = x;
            destRect.Y = y;
            collisionRect.Y = DestinationRect.Y + collisionDefinition.Y;
            collisionRect.X = DestinationRect.X + collisionDefinition.X;
            collisionRect.Width = collisionDefinition.Width;
            collisionRect.Height = collisionDefinition.Height;
            foreach (ISpriteWatcher watcher in watchers)
            {
                watcher.RegisterMovement(this);
            }
        }

        /// <summary>
        /// Sets the position of the sprite explicitly.
        /// </summary>
        public void SetPosition(Vector2 pos)
        {
            precisePos = pos;
            int x = (int)pos.X;
            int y = (int)pos.Y;

            realDestRect.X += x - DestinationRect.X;
            realDestRect.Y += y - DestinationRect.Y;
            destRect.X = x;
            destRect.Y = y;

            collisionRect.Y = DestinationRect.Y + collisionDefinition.Y;
            collisionRect.X = DestinationRect.X + collisionDefinition.X;
            collisionRect.Width = collisionDefinition.Width;
            collisionRect.Height = collisionDefinition.Height;

            foreach (ISpriteWatcher watcher in watchers)
            {
                watcher.RegisterMovement(this);
            }
        }

        /// <summary>
        /// Sets the position of the sprite explicitly.
        /// </summary>
        public void SetPosition(Point pos)
        {
            precisePos = pos.AsVector2();
            int x = pos.X;
            int y = pos.Y;

            realDestRect.X += x - DestinationRect.X;
            realDestRect.Y += y - DestinationRect.Y;
            destRect.X = x;
            destRect.Y = y;

            collisionRect.Y = DestinationRect.Y + collisionDefinition.Y;
            collisionRect.X = DestinationRect.X + collisionDefinition.X;
            collisionRect.Width = collisionDefinition.Width;
            collisionRect.Height = collisionDefinition.Height;

            foreach (ISpriteWatcher watcher in watchers)
            {
                watcher.RegisterMovement(this);
            }
        }

        /// <summary>
        /// Sets the scale value for the sprite.
        /// </summary>
        /// <remarks>See the description for GetScale().</remarks>
        public virtual void SetScale(float s)
        {
        }

        /// <summary>
        /// Gets the scale value for the sprite.
        /// </summary>
        public virtual float GetScale()
        {
            return 1.0f;
        }

        /// <summary>
        /// Gets the sprite's center x and y coordinates as a Point structure.
        /// </summary>
        public Point Center
        {
            get
            {
                return new Point(CenterX, CenterY);
            }
        }

        /// <summary>
        /// Gets the sprite's center x and y coordinates as a Vector2 structure.
        /// </summary>
        public Vector2 CenterPos
        {
            get
            {
                return new Vector2(CenterX, CenterY);
            }
        }

        /// <summary>
        /// Gets the sprite's center x coordinate.
        /// </summary>
        public int CenterX
        {
            get
            {
                return this.collisionRect.X + (this.collisionRect.Width / 2);
            }
        }

        /// <summary>
        /// Gets the sprite's center y coordinate.
        /// </summary>
        public int CenterY
        {
            get
            {
                return this.collisionRect.Y + (this.collisionRect.Height / 2);
            }
        }

        /// <summary>
        /// Gets the sprite's x and y coordinates as a Point structure.
        /// </summary>
        public Point Position
        {
            get
            {
                return new Point(X, Y);
            }
        }

        /// <summary>
        /// Gets the sprite's x and y coordinates as a Vector2 structure.
        /// </summary>
        public Vector2 Pos
        {
            get
            {
                return new Vector2(X, Y);
            }
        }

        /// <summary>
        /// Gets the sprite's precise position.
        /// </summary>
        public Vector2 PrecisePos
        {
            get
            {
                return precisePos;
            }
        }

        public int CameraX
        {
            get { return X; }
        }

        public int CameraY
        {
            get { return Y; }
        }

        public int CameraOffsetX
        {
            get { return X; }
        }

        public int CameraOffsetY
        {
            get { return Y; }
        }

        public int CameraCenterX
        {
            get { return CenterX; }
        }

        public int CameraCenterY
        {
            get { return CenterY; }
        }

        /// <summary>
        /// Draws the sprite using its renderer, if it is visible.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to draw with.</param>
        public void Draw(ScaledSpriteBatch spriteBatch)
        {
            if (Visible && SpriteRenderer != null)
            {
                SpriteRenderer.Draw(spriteBatch, this);
            }
        }

        protected void RecalculateDrawingColor()
        {
            // The colour is rebuilt only when a channel differs. Alpha comes from the cached byte,
            // not from the tint's A.
            if (this._drawingColor.R != this.Tint.R || this._drawingColor.G != this.Tint.G || 
                this._drawingColor.B != this.Tint.B || this._drawingColor.A != this.AlphaAsByte)
            {
                this._drawingColor = new Color(this.Tint.R, this.Tint.G, this.Tint.B, this.AlphaAsByte);
            }
        }

        internal Microsoft.Xna.Framework.Color DrawingColor
        {
            get { return _drawingColor; }
        }

        /// <summary>
        /// Gets the cached alpha value as a byte.
        /// </summary>
        public byte AlphaAsByte
        {
            get { return m_alphaAsByte; }
        }


        /// <summary>
        /// Sets the alpha value of the sprite, basically how transparent it is.
        /// </summary>
        public float Alpha
        {
            get
            {
                return this.alpha;
            }
            set
            {
            this.alpha = value;				
			
			// Linked sprites get the Alpha property, so their cached byte, drawing colour and
			// own linked sprites are updated too.
			if(linkedSprites != null)
			{
				foreach(Sprite sp in linkedSprites)
					sp.Alpha = alpha;
			}
			
			// Out-of-range alpha is clamped only in the cached byte; the float keeps the raw
			// value. Inside the range the value is truncated, so 0.5 becomes 127, not 128.
			if (Alpha > 1.0f)
			{
				m_alphaAsByte = byte.MaxValue;
			}
			else if (Alpha < 0.0f)
			{
				m_alphaAsByte = byte.MinValue;
			}
			else
			{
				byte cachedByte = (byte)(Alpha * 255.0f);
				m_alphaAsByte = cachedByte;
			}
            RecalculateDrawingColor();
            }
        }


        /// <summary>
        /// Gets or sets the drawing origin of the sprite.
        /// </summary>
        public Vector2 origin
        {
            get
            {
                return this.m_origin;
            }
            set
            {
                this.m_origin = value;
                RecalculateDestinationRect();
            }
        }

        /// <summary>
        /// Sets the x of the offset by integer.
        /// </summary>
        public void SetOriginX(int x)
        {
            this.m_origin.X = x;
            RecalculateDestinationRect();
        }

        /// <summary>
        /// Sets the y of the offset by integer.
        /// </summary>
        public void SetOriginY(int y)
        {
            this.m_origin.Y = y;
            RecalculateDestinationRect();
        }

        /// <summary>
        /// Adds an integer-based amount to the x offset to draw the sprite at using recalculate destination rect (sets origin!).
        /// </summary>
        public void AddOriginX(int dx)
        {
            this.m_origin.X += dx;
            RecalculateDestinationRect();
        }

        public void AddOriginXY(int dx, int dy)
        {
            this.m_origin.X += dx;
            this.m_origin.Y += dy;
            RecalculateDestinationRect();
        }

        /// <summary>
        /// Adds an integer-based amount to the y offset to draw the sprite at using recalculate destination rect (sets origin!).
        /// </summary>
        public void AddOriginY(int dy)
        {
            this.m_origin.Y += dy;
            RecalculateDestinationRect();
        }

        /// <summary>
        /// Sets whether or not the sprite's being flipped (Uses SpriteEffects.FlipHorizontally).
        /// </summary>
        public SpriteEffects flipped
        {
            get
            {
                return this.m_flipped;
            }
            set
            {
                this.m_flipped = value;
                RecalculateDestinationRect();
            }
        }

        /// <summary>
        /// Sets whether the sprite is flipped, given a boolean value for flipping or not (Uses SpriteEffects.FlipHorizontally).
        /// </summary>
        public bool IsFlipped
        {
            get { return this.flipped == SpriteEffects.FlipHorizontally; }
            set { this.flipped = (value == true) ? SpriteEffects.FlipHorizontally : SpriteEffects.None; }
        }

        /// <summary>
        /// Sets whether the sprite is flipped, given an integer value for flipping or not (sets (-1, 1) -1 == flipped, 1 == normal).
        /// </summary>
        public int FlipValue
        {
            get
            {
                return (IsFlipped == true) ? -1 : 1;
            }
            set
            {
                // Zero counts as not flipped; only negative values flip the sprite.
                if (value < 0)
                {
                    IsFlipped = true;
                    return;
                }
                IsFlipped = false;
            }
        }

        /// <summary>
        /// Returns an integer value for whether the sprite is flipped or not (-1 == flipped, 1 == normal)
        /// </summary>
        /// <returns>Int having value 1 if sprite is not flipped, and -1 if the sprite is flipped.</returns>
        public int Flip()
        {
            return (IsFlipped == true) ? -1 : 1;
        }

        /// <summary>
        /// Draws the sprite with a particular color for it.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch effect to use.</param>
        /// <param name="tint">The tint color to draw the sprite in.</param>
        public void DrawTinted(ScaledSpriteBatch spriteBatch, Color tint)
        {
            if (Visible && SpriteRenderer != null)
            {
                SpriteRenderer.DrawTinted(spriteBatch, this, tint);
            }
        }

        /// <summary>
        /// Creates the renderer's render targets for this sprite.
        /// </summary>
        public void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
        {
            if (SpriteRenderer != null)
            {
                SpriteRenderer.CreateRenderTargets(spriteBatch, this);
            }
        }

        /// <summary>
        /// Changes the destRect, angle, flip, and  origin for this sprite to draw at.
        /// </summary>
        /// <param name="dest">The destination rectangle of the sprite.</param>
        /// <param name="angle">The angle to draw the sprite at in radians.</param>
        /// <param name="flip">Whether or not the sprite should be flipped.</param>
        /// <param name="origin">The offset on the sprite to draw the graphic at.</param>
        public void BatchChangeHeavy(Rectangle dest, float angle, SpriteEffects flip, Vector2 origin)
        {
            // Both the precise position and destRect are replaced before one recalculation. This
            // skips the three recalculations the separate property setters would run. The
            // collision rectangle is not updated here.
            precisePos = Parse.ToVector2(dest);
            destRect = dest;

            this.m_angle = angle;
            this.m_flipped = flip;
            this.m_origin = origin;

            RecalculateDestinationRect();
        }

        /// <summary>
        /// Changes the destination, angle, flip and origin of the sprite at once, recalculating the destination rectangle only once.
        /// </summary>
        /// <param name="x">Destination x</param>
        /// <param name="y">Destination y</param>
        /// <param name="dW">Destination width</param>
        /// <param name="dH">Destination height</param>
        /// <param name="angle">Angle to draw at in radians</param>
        /// <param name="flip">Whether or not to flip the sprite</param>
        /// <param name="origin">Origin offset described as a Vector2.</param>
        public void BatchChangeHeavy(int x, int y, int dW, int dH, float angle, SpriteEffects flip, Vector2 origin)
        {
            precisePos = new Vector2(x, y);
            destRect = new Rectangle(x, y, dW, dH);
            this.m_angle = angle;
            this.m_flipped = flip;
            this.m_origin = origin;
            RecalculateDestinationRect();
        }

        public void BatchChange(int? x, int? y, float? angle, SpriteEffects? flip, Vector2? origin)
        {
            bool serviced = false;

            if (x.HasValue)
            {
                // X and Y go through their setters, which shift realDestRect, so only angle, flip
                // or origin changes need a full recalculation.
                this.SetDestinationRectX((int)x);
            }

            if (y.HasValue)
            {
                this.SetDestinationRectY((int)y);
            }

            if (angle.HasValue)
            {
                this.m_angle = (float)angle;
                serviced = true;
            }

            if (flip.HasValue)
            {
                this.m_flipped = (SpriteEffects)flip;
                serviced = true;
            }

            if (origin.HasValue)
            {
                this.m_origin = (Vector2)origin;
                serviced = true;
            }

            if (serviced == true)
            {
                RecalculateDestinationRect();
            }
        }

        /// <summary>
        /// This gets the hash code that is unqiue for the sprite - when stored in a dictionary, it returns its contents
        /// in near to O(1) time.
        /// 
        /// This hash code is unique to each spriteID.
        /// </summary>
        public override int GetHashCode()
        {
            return hashCode;
        }

        /// <summary>
        /// Gets the tint color of the sprite.
        /// </summary>
        public Color Tint
        {
            get
            {
                return this.m_tint;
            }
            set
            {
                this.m_tint = value;
                RecalculateDrawingColor();
            }
        }

        /// <summary>
        /// Sets the red value of the sprite (0-255)
        /// </summary>
        /// <remarks>Useful for dynamically changing the sky, or for shaders.</remarks>
        public void SetTintR(byte red)
        {
            this.m_tint.R = red;
            RecalculateDrawingColor();
        }

        /// <summary>
        /// Sets the green factor of the sprite (0-255);
        /// </summary>
        /// <remarks>Useful for dynamically changing the sky, or for shaders.</remarks>
        public void SetTintG(byte green)
        {
            this.m_tint.G = green;
            RecalculateDrawingColor();
        }

        /// <summary>
        /// Sets the blue factor of the sprite (0-255)
        /// </summary>
        /// <remarks>Useful for dynamically changing the sky, or for shaders.</remarks>
        public void SetTintB(byte blue)
        {
            this.m_tint.B = blue;
            RecalculateDrawingColor();
        }

        /// <summary>
        /// Adds the value given to the red factor of the sprite.
        /// </summary>
        public void AddTintR(byte red)
        {
            // Byte addition wraps around, so a red value of 250 plus 10 gives 4.
            this.m_tint.R += red;
            RecalculateDrawingColor();
        }

        /// <summary>
        /// Adds the value given to the green factor of the sprite.
        /// </summary>
        public void AddTintG(byte green)
        {
            this.m_tint.G += green;
            RecalculateDrawingColor();
        }

        /// <summary>
        /// Adds the value given to the blue factor of the sprite.
        /// </summary>
        public void AddTintB(byte blue)
        {
            this.m_tint.B += blue;
            RecalculateDrawingColor();
        }

        /// <summary>
        /// Does the sprite's update method where updates happen.
        /// </summary>
        /// <param name="elapsedSeconds">Amount of time elapsed since last frame.</param>
        public void Update(double elapsedSeconds)
        {
            // An index loop is used so animators added during an update are also run this frame.
            // Removing one during the loop can skip the next animator.
            for (var i = 0; i < SpriteAnimators.Count; i++)
            {
                this.SpriteAnimators[i].Update(this);
            }
        }

        /// <summary>
        /// Sets the destination of the sprite and remaps it accordingly.
        /// </summary>
        public Rectangle DestinationRect
        {
            get
            {
                return this.destRect;
            }
            set
            {
                // Setting the whole rectangle throws away any fractional precise position.
                precisePos = new Vector2(value.X, value.Y);
                destRect = value;
                RecalculateDestinationRect();
            }
        }

        /// <summary>
        /// Sets the width of the destination rectangle for the sprite.
        /// </summary>
        public int SetDestinationRectWidth(int width)
        {
            destRect.Width = width;
            RecalculateDestinationRect();
            return width;
        }

        /// <summary>
        /// Sets the height of the destination rectangle for the sprite.
        /// </summary>
        public int SetDestinationRectHeight(int height)
        {
            destRect.Height = height;
            RecalculateDestinationRect();
            return height;
        }

        /// <summary>
        /// Sets the width and height of the destination rectangle of the sprite.
        /// </summary>
        public void SetDestinationRectBounds(int width, int height)
        {
            destRect.Width = width;
            destRect.Height = height;
            RecalculateDestinationRect();
        }

        /// <summary>
        /// Sets the x position in pixels from origin of the destination rect. 
        /// </summary>
        public int SetDestinationRectX(int x)
        {
            return X = x;
        }

        /// <summary>
        /// Sets the y position in pixels from origin of the destination rect. 
        /// </summary>
        public int SetDestinationRectY(int y)
        {
            return Y = y;
        }

        /// <summary>
        /// Increments the width of the destination rectangle by a given dw
        /// </summary>
        /// <param name="dw">The amount of change between this width and the new width of the destinationRect.</param>
        public void AddDestinationRectWidth(int dw)
        {
            destRect.Width += dw;
            RecalculateDestinationRect();
        }

        /// <summary>
        /// Increases the height of the destination rectangle by a given dh change.
        /// </summary>
        /// <param name="dh">The amount of change between this height and the new height of the destinationRect.</param>
        public void AddDestinationRectHeight(int dh)
        {
            destRect.Height += dh;
            RecalculateDestinationRect();
        }
    }
}
