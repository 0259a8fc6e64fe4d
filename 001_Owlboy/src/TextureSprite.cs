/*
 * Describes sprites drawn from one or more named or already loaded textures through a
 * TextureSpriteRenderer, plus a pooled subclass and a small size-and-texture record. Each
 * constructor builds a renderer and sets source and destination rectangles from given or
 * name-parsed sizes, then calls Init to attach the renderer. The static CreateSprite family builds
 * on those constructors: it loads the texture, sets position, resets the color swap and puts the
 * sprite on a layer or sprite manager. Later calls can swap the renderer or its texture list, move
 * the source rectangle, set origin and scale, and attach an animator whose slots DefineAnimation
 * fills in order. ReuseSprite attaches a hidden animator that hands the sprite back to its pool
 * when it is destroyed, and Place resets its animators for the next use.
 */
using System;
using System.Diagnostics;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy
{
	/// <summary>
	/// The sprite keeps size, destination rectangle, origin and animator, while its
	/// TextureSpriteRenderer holds the texture names, loaded textures and source rectangle; most
	/// members here forward to that renderer.
	/// </summary>
	[DebuggerDisplay("Spr: {spriteID}, {X}, {Y}, {TexRenderer.textureName[0]}")]
	public class TextureSprite : Sprite
	{
		/// <summary>
		/// Kept so the texture-swapping methods can build replacement renderers against the same
		/// handler.
		/// </summary>
		private readonly SpriteHandler spriteHandler;

		/// <summary>
		/// Nominal size set by the sized constructors and texture swaps; ReplaceTexture rebuilds
		/// with it, but SetScale and the Texture2D overloads of SetNewTexture leave it unchanged.
		/// </summary>
		protected int _width,_height;

		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public int Height
		{
			get { return _height; }
			set { _height = value; }
		}

		/// <summary>
		/// In this class only CreateSpriteWithID assigns the id, by writing the field directly.
		/// </summary>
		public string SpriteId
		{
			get { return spriteID; }
			private set { spriteID = value; }
		}

		public TextureSpriteAnimator Animator { get; set; }

		public TextureSprite(SpriteHandler spriteHandler)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler);
			Init(tr, -1);
		}

		public TextureSprite(SpriteHandler spriteHandler, string texture)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, texture);
			Init(tr, -1);
		}

		public TextureSprite(SpriteHandler spriteHandler, params string[] texture)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, texture);
			Init(tr, -1);
		}

		/// <summary>
		/// Source and destination both start at (0,0) with the given size, so the sprite draws that
		/// top-left region at scale 1; both are set before Init so its recalculation sees them.
		/// </summary>
		public TextureSprite(SpriteHandler spriteHandler, int width, int height, params string[] texture)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, texture);
			tr.SourceRect = new Rectangle(0, 0, width, height);
			DestinationRect = new Rectangle(0, 0, width, height);
			Width = width;
			Height = height;
			Init(tr, -1);
		}

		/// <summary>
		/// With findDimensions the name is split on '_' and 'x': "spr_ball_16x16" gives spr, ball,
		/// 16, 16, so parts 2 and 3 give 16×16; without "spr_", as in "ball_16x16", parts 1 and 2
		/// are used, and int.Parse throws FormatException if they aren't numbers.
		/// </summary>
		public TextureSprite(SpriteHandler spriteHandler, string textureName, bool findDimensions, int originX = 0, int originY = 0, int zOrder = -1,
			SpriteEffects flipped = SpriteEffects.None)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, textureName.ToLowerInvariant());
			if (findDimensions)
			{
				string[] parts = textureName.Split('_', 'x');
				int x = 0, y = 0;
				if (textureName.Contains("spr_"))
				{
					x = int.Parse(parts[2]);
					y = int.Parse(parts[3]);
				}
				else
				{
					x = int.Parse(parts[1]);
					y = int.Parse(parts[2]);
				}

				tr.SourceRect = new Rectangle(0, 0, x, y);
				DestinationRect = new Rectangle(0, 0, x, y);
				Width = x;
				Height = y;
			}
			SetOrigin(originX, originY);

			// -1 means keep the zOrder the base class starts with.
			if (zOrder != -1)
				this.zOrder = zOrder;
			this.flipped = flipped;

			Init(tr, -1);
		}

		public TextureSprite(SpriteHandler spriteHandler, Texture2D texture)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, texture);
			Init(tr, -1);
		}

		public TextureSprite(SpriteHandler spriteHandler, Texture2D[] textures, int width, int height)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, textures);
			tr.SourceRect = new Rectangle(0, 0, width, height);
			DestinationRect = new Rectangle(0, 0, width, height);
			Width = width;
			Height = height;
			Init(tr, -1);
		}

		/// <summary>
		/// Only the destination is given; the source rectangle stays as the renderer sets it.
		/// </summary>
		public TextureSprite(SpriteHandler spriteHandler, string texture, Rectangle destinationRect)
		{
			this.spriteHandler = spriteHandler;
			DestinationRect = destinationRect;
			var tr = new TextureSpriteRenderer(spriteHandler, texture.ToLowerInvariant());
			Init(tr, -1);
		}

		public TextureSprite(SpriteHandler spriteHandler, string texture, int width, int height)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, texture.ToLowerInvariant());
			tr.SourceRect = new Rectangle(0, 0, width, height);
			DestinationRect = new Rectangle(0, 0, width, height);
			Width = width;
			Height = height;
			Init(tr, -1);
		}


		/// <summary>
		/// Every constructor ends here so the renderer and any rectangle set earlier are in place
		/// before the destination and color recalculations; -1 marks that no color swap is applied.
		/// </summary>
		void Init(TextureSpriteRenderer tr, int colorswap)
		{
			SpriteRenderer = tr;
			ColorSwap = colorswap;
			RecalculateDestinationRect();
			RecalculateDrawingColor();
		}

		/// <summary>
		/// The (int) casts truncate toward zero, so a position of (3.9, -1.5) becomes (3, -1).
		/// </summary>
		public static TextureSprite CreateSprite(SpriteHandler spriteHandler, string texture, int width, int height, Vector2 pos, SpriteList spriteList)
		{
			return CreateSprite(spriteHandler, texture, width, height, (int)pos.X, (int)pos.Y, spriteList);
		}

		/// <summary>
		/// Loads the texture before placing the sprite; it joins spriteList through Layer only when
		/// addToLayer is true, and ColorSwap -1 marks it as not recolored.
		/// </summary>
		public static TextureSprite CreateSprite(SpriteHandler spriteHandler, string texture, int width, int height, int x, int y, SpriteList spriteList, bool addToLayer = true)
		{
			var sprite = new TextureSprite(spriteHandler, texture, width, height);
			sprite.LoadTexture();
			sprite.X = x;
			sprite.Y = y;
			if (addToLayer)
				sprite.Layer = spriteList;
			sprite.ColorSwap = -1;
			return sprite;
		}

		public static TextureSprite CreateSprite(SpriteHandler spriteHandler, string texture, int width, int height, SpriteList spriteList)
		{
			return CreateSprite(spriteHandler, texture, width, height, 0, 0, spriteList);
		}

		public static TextureSprite CreateSprite(Level level, string texture, int width, int height, Vector2 pos, SpriteList spriteList = null)
		{
			return CreateSprite(level, texture, width, height, (int)pos.X, (int)pos.Y, spriteList);
		}

		public static TextureSprite CreateSprite(Level level, string texture, int width, int height, SpriteList spriteList, bool addToLayer = true)
		{
			return CreateSprite(level, texture, width, height, 0, 0, spriteList, addToLayer);
		}

		/// <summary>
		/// The texture list is copied to an array before the string[] overload builds the sprite.
		/// </summary>
		public static TextureSprite CreateSprite(SpriteCreateInfo spriteInfo, Level level, int x, int y, SpriteList spriteList = null, bool addToLayer = true)
		{
			var texArray = spriteInfo.texture.ToArray();

			return CreateSprite(level, texArray, spriteInfo.width, spriteInfo.height, x, y, spriteList, addToLayer);
		}


		/// <summary>
		/// With addToLayer true an explicit spriteList wins and a null one falls back to
		/// AddToLayer(level); with false the sprite is on no layer.
		/// </summary>
		public static TextureSprite CreateSprite(Level level, string[] texture, int width, int height, int x, int y, SpriteList spriteList = null, bool addToLayer = true)
		{
			var sprite = new TextureSprite(level.sprites, texture, width, height);
			sprite.LoadTexture();
			sprite.X = x;
			sprite.Y = y;
			if (addToLayer)
			{
				if (spriteList != null)
					sprite.Layer = spriteList;
				else
					sprite.AddToLayer(level);
			}
			sprite.ColorSwap = -1;
			return sprite;
		}

		/// <summary>
		/// Copies texture names, size, position, layer and origin; flip, color swap and animators
		/// are not copied.
		/// </summary>
		public static TextureSprite FromSameTexturedSprite(Level level, TextureSprite sameTexturedSprite, bool addToLayer = true)
		{
			var nearSpr = sameTexturedSprite;
			var sprite = CreateSprite(level, nearSpr.TexRenderer.textureName, nearSpr.Width, nearSpr.Height, nearSpr.X, nearSpr.Y,
				nearSpr.Layer, addToLayer);
			sprite.origin = nearSpr.origin;
			return sprite;
		}

		/// <summary>
		/// The swap index is stored after recoloring so AddTextures can look up and apply the same
		/// swap to added textures.
		/// </summary>
		public void Recolor(ColorSwap swap)
		{
			this.TexRenderer.RecolorTextures(swap);
			this.ColorSwap = swap.Index;
		}

		/// <summary>
		/// Cuts each texture name at its first ",{" so a recolored name such as "tree,{...}"
		/// becomes "tree"; textures are reassigned and ColorSwap reset only if some name changed,
		/// while Recolored is cleared in every case.
		/// </summary>
		public void RemoveRecolor()
		{
			bool dirty = false;
			String[] newNames = new String[TexRenderer.textureName.Length];
			for (int i = 0; i < newNames.Length; i++)
			{
				string name = TexRenderer.textureName[i];
				int split = name.IndexOf(",{", StringComparison.InvariantCulture);
				if (split != -1)
				{
					newNames[i] = name.Remove(split);
					dirty = true;
				}
				else
					newNames[i] = name;
			}
			if (dirty)
			{
				this.TexRenderer.Texture = newNames;
				this.ColorSwap = -1;
			}

			this.TexRenderer.Recolored = false;
		}

		/// <summary>
		/// Index of the applied color swap, or -1 when none is applied.
		/// </summary>
		public int ColorSwap { get; set; }

		/// <summary>
		/// A null layer name picks level.spriteLayer, otherwise the layer is looked up in
		/// layerDictionary by name; the unique id is assigned after the sprite is built.
		/// </summary>
		public static TextureSprite CreateSpriteWithID(Level level, string texture, int width, int height, int x, int y, string layer = null)
		{
			var sprite = CreateSprite(level, texture, width, height, x, y, layer == null ? level.spriteLayer : level.layerDictionary[layer]);
			sprite.spriteID = GameInfo.UniqueSpriteId;
			return sprite;
		}

		/// <summary>
		/// A null layer is passed on, so CreateSprite falls back to AddToLayer(level).
		/// </summary>
		public static TextureSprite CreateSpriteWithID(Level level, string texture, int width, int height, int x, int y, SpriteList layer = null)
		{
			var sprite = CreateSprite(level, texture, width, height, x, y, layer);
			sprite.spriteID = GameInfo.UniqueSpriteId;
			return sprite;
		}

		public static TextureSprite CreateSprite(Level level, string texture, int width, int height, int x, int y, SpriteList spriteList = null, bool addToLayer = true)
		{
			return CreateSprite(level, new[] { texture }, width, height, x, y, spriteList, addToLayer);
		}

		/// <summary>
		/// The sprite goes to the SpriteManager instead of a layer.
		/// </summary>
		public static TextureSprite CreateSprite(Level level, string texture, int width, int height, int x, int y, SpriteManager spriteManager)
		{
			var sprite = new TextureSprite(level.sprites, texture, width, height);
			sprite.LoadTexture();
			sprite.X = x;
			sprite.Y = y;
			sprite.ColorSwap = -1;
			spriteManager.AddSprite(sprite);
			return sprite;
		}

		public static TextureSprite CreateSprite(string texture, int width, int height, int x, int y, string layerName, Level level)
		{
			return CreateSprite(level, texture, width, height, x, y, level.layerDictionary[layerName]);
		}

		/// <summary>
		/// Loaded but left at (0,0) and on no layer.
		/// </summary>
		public static TextureSprite WithoutPos(SpriteHandler spriteHandler, string textureName, int width, int height)
		{
			var sprite = new TextureSprite(spriteHandler, textureName, width, height);
			sprite.LoadTexture();
			sprite.ColorSwap = -1;
			return sprite;
		}

		/// <summary>
		/// "spr_" names are parsed like the findDimensions constructor. For other names, if parts 1
		/// and 2 both parse, as 320 and 180 in "sky_320x180", that size is used; otherwise, as for
		/// "sky", the sprite is built at 0×0 and then takes the first loaded texture's pixel size.
		/// </summary>
		public static TextureSprite FromTextureName(Level level, string textureName, int x, int y, SpriteList spriteList = null)
		{
			string[] parts = textureName.Split('_', 'x');
			int w = 0, h = 0;
			bool dimensionsKnown = false;
			if (textureName.Contains("spr_"))
			{
				w = int.Parse(parts[2]);
				h = int.Parse(parts[3]);
			}
			else
			{
				dimensionsKnown = true;
				if (parts.Length > 2 && int.TryParse(parts[1], out w) && int.TryParse(parts[2], out h))
					dimensionsKnown = false;
			}

			var sprite = CreateSprite(level, textureName, w, h, x, y, spriteList);
			// Size, destination and source are all set from the texture so drawing covers the
			// whole image.
			if (dimensionsKnown)
			{
				Texture2D tex = sprite.TexRenderer._texture[0];
				int width = tex.Width;
				int height = tex.Height;
				sprite.Width = width;
				sprite.Height = height;
				sprite.SetDestinationRectBounds(sprite.Width, sprite.Height);
				sprite.SetSourceRect(0, 0, width, height);
			}

			return sprite;
		}

		/// <summary>
		/// The new sprite sits at nearSprite's position plus the offset, on the same layer and with
		/// the same flip.
		/// </summary>
		public static TextureSprite CreateSprite(Level level, string textureName, TextureSprite nearSprite, int offsetX = 0, int offsetY = 0)
		{
			var sprite = FromTextureName(level, textureName, nearSprite.X + offsetX, nearSprite.Y + offsetY, nearSprite.Layer);
			sprite.IsFlipped = nearSprite.IsFlipped;
			return sprite;
		}

		public TextureSprite(SpriteHandler spriteHandler, String[] texture, int width, int height)
		{
			this.spriteHandler = spriteHandler;
			var tr = new TextureSpriteRenderer(spriteHandler, texture);
			tr.SourceRect = new Rectangle(0, 0, width, height);
			DestinationRect = new Rectangle(0, 0, width, height);
			Width = width;
			Height = height;
			Init(tr, -1);
		}

		/// <summary>
		/// The cast throws InvalidCastException if the renderer was replaced by one that is not a
		/// TextureSpriteRenderer.
		/// </summary>
		public void LoadTexture()
		{
			TextureSpriteRenderer tR = (TextureSpriteRenderer)SpriteRenderer;
			tR.loadTexture();
		}

		public TextureSpriteRenderer TexRenderer { get { return (TextureSpriteRenderer)SpriteRenderer; } }

		/// <summary>
		/// Reads give -1 when no animator exists; setting needs one from CreateAnimations or
		/// CreateCustomTimingAnimations.
		/// </summary>
		public int CurrentAnim
		{
			get { if (Animator != null) return Animator.CurrentAnimation; return -1; }
			set { Animator.PlayAnimation(value); }
		}

		public int CurrentFrame
		{
			get { if (Animator != null) return Animator.CurrentFrame; return -1; }
			set { Animator.CurrentFrame = value; }
		}

		/// <summary>
		/// With a handler the sprite is given through self; with a level it goes to the
		/// constructor. Either way the animator becomes Animator and is added to the sprite's
		/// animators.
		/// </summary>
		public CustomTimingSpriteAnimator CreateCustomTimingAnimations(Level level, int numberOfAnims, bool active = true, SpriteHandler spriteHandler = null)
		{
			var ani = spriteHandler == null
				? new CustomTimingSpriteAnimator(level, this, numberOfAnims) { active = active }
				: new CustomTimingSpriteAnimator(spriteHandler, this, numberOfAnims) { self = this, active = active };

			Animator = ani;
			AddAnimator(ani);
			return ani;
		}

		/// <summary>
		/// Replaces Animator; a previously created animator is not removed from the sprite's
		/// animator list here.
		/// </summary>
		public TextureSpriteAnimator CreateAnimations(SpriteHandler handler, int numberOfAnims, bool active = true)
		{
			Animator = new TextureSpriteAnimator(handler, numberOfAnims) { self = this, active = active };
			AddAnimator(Animator);
			return Animator;
		}

		public TextureSpriteAnimator CreateAnimations(Level level, int numberOfAnims = 0, bool active = true, SpriteHandler spriteHandler = null)
		{
			if (spriteHandler == null)
				Animator = new TextureSpriteAnimator(level, this, numberOfAnims) { active = active };
			else
				Animator = new TextureSpriteAnimator(spriteHandler, numberOfAnims) { self = this, active = active };

			AddAnimator(Animator);
			return Animator;
		}

		public void DefineAnimation(int numFrames, int numLoops = -1, int repeatFrame = 0, float frameDelay = 0.12f, int goToAnimAtEnd = -1, string animName = "", GameMovements.EnemyMovements.Action actionOnEnd = null)
		{
			// Each call defines the next animation slot, so animations are numbered in the order
			// they are defined. frameDelay is in seconds per frame by the default of 0.12. A full
			// animator grows by one slot, so CreateAnimations(level) may be followed by any number.
			if (Animator.LastAddedAnimation + 1 >= Animator.NumberOfAnimations)
				Animator.IncreaseAnimationCapacity(1);
			Animator.setAnimationDetails(Animator.LastAddedAnimation + 1, numFrames, numLoops, repeatFrame, frameDelay, goToAnimAtEnd, animName, 0, actionOnEnd);
		}
		/// <summary>
		/// Same slot rule as the overload above, with the name as the second parameter.
		/// </summary>
		public void DefineAnimation(int numFrames, string animName, int numLoops = -1, int repeatFrame = 0, float frameDelay = 0.12f, int goToAnimAtEnd = -1, GameMovements.EnemyMovements.Action actionOnEnd = null)
		{
			if (Animator.LastAddedAnimation + 1 >= Animator.NumberOfAnimations)
				Animator.IncreaseAnimationCapacity(1);
			Animator.setAnimationDetails(Animator.LastAddedAnimation + 1, numFrames, numLoops, repeatFrame, frameDelay, goToAnimAtEnd, animName, 0, actionOnEnd);
		}

		/// <summary>
		/// The direct cast needs the animator from CreateCustomTimingAnimations; any other animator
		/// type throws InvalidCastException.
		/// </summary>
		public void SetCustomFrameDelay(int animation, int frame, float delay)
		{
			var ani = (ScreenManagement.Animators.CustomTimingSpriteAnimator)Animator;
			ani.SetFrameDelay(animation, frame, delay);
		}

		/// <summary>
		/// Scales from the source size: a 16-pixel-wide source at s = 1.5 gives a 24-pixel-wide
		/// destination.
		/// </summary>
		public override void SetScale(float s)
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			destRect.Width = (int)((rend.SourceRect.Width) * s);
			destRect.Height = (int)((rend.SourceRect.Height) * s);
			RecalculateDestinationRect();
		}

		/// <summary>
		/// Uses width only: a 24-wide destination over a 16-wide source returns 1.5, whatever the
		/// height ratio.
		/// </summary>
		public override float GetScale()
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			return (float)DestinationRect.Width / rend.SourceRect.Width;
		}

		/// <summary>
		/// Changes only what is sampled; the destination keeps its size, so a differently sized
		/// source is stretched to it.
		/// </summary>
		public void SetSourceRect(int x, int y, int w, int h)
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			rend.SourceRect = new Rectangle(x, y, w, h);
		}


		public void SetSourceRect(Rectangle newSourceRect)
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			rend.SourceRect = newSourceRect;
		}

		/// <summary>
		/// Rectangle is a struct, so each of these setters builds a new rectangle with one part
		/// changed and assigns it back.
		/// </summary>
		public void SetSourceRectX(int x)
		{
			var rect = this.TexRenderer.SourceRect;
			this.TexRenderer.SourceRect = new Rectangle(x, rect.Y, rect.Width, rect.Height);
		}

		public void SetSourceRectY(int y)
		{
			var rect = this.TexRenderer.SourceRect;
			this.TexRenderer.SourceRect = new Rectangle(rect.X, y, rect.Width, rect.Height);
		}
		public void SetSourceRectWidth(int w)
		{
			var rect = this.TexRenderer.SourceRect;
			this.TexRenderer.SourceRect = new Rectangle(rect.X, rect.Y, w, rect.Height);
		}

		public void SetSourceRectHeight(int h)
		{
			var rect = this.TexRenderer.SourceRect;
			this.TexRenderer.SourceRect = new Rectangle(rect.X, rect.Y, rect.Width, h);
		}

		public void SetSourceRectPos(int x, int y)
		{
			var rect = this.TexRenderer.SourceRect;
			this.TexRenderer.SourceRect = new Rectangle(x, y, rect.Width, rect.Height);
		}

		public void SetSourceRectBounds(int w, int h)
		{
			var rect = this.TexRenderer.SourceRect;
			this.TexRenderer.SourceRect = new Rectangle(rect.X, rect.Y, w, h);
		}

		/// <summary>
		/// The getter gives the first texture name or "" when there are none; the setter replaces
		/// every frame with one lowercased name.
		/// </summary>
		public String Texture
		{
			get
			{
				TextureSpriteRenderer rend = (TextureSpriteRenderer)SpriteRenderer;
				if (rend.textureName == null || rend.textureName.Length <= 0)
					return "";
				return rend.textureName[0];
			}
			set
			{
				TextureSpriteRenderer rend = (TextureSpriteRenderer)this.SpriteRenderer;
				rend.Texture = new String[] { value.ToLowerInvariant() };
			}
		}

		/// <summary>
		/// Names are used as given, without the lowercasing the Texture setter applies.
		/// </summary>
		public void SetTexture(params String[] paths)
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			rend.Texture = paths;
		}

		/// <summary>
		/// Swaps only the texture collection inside the current renderer, so its source rectangle
		/// and shader stay; only the destination size changes.
		/// </summary>
		public void SetNewTexture(Texture2D texture, int width, int height)
		{
			TexRenderer._texture = new TextureSpriteRenderer.TextureCollection(this.TexRenderer, texture);
			SetDestinationRectBounds(width, height);
		}
		public void SetNewTexture(Texture2D texture)
		{
			TexRenderer._texture = new TextureSpriteRenderer.TextureCollection(this.TexRenderer, texture);
			SetDestinationRectBounds(texture.Width, texture.Height);
		}

		/// <summary>
		/// Builds a fresh renderer from the names alone; nothing from the previous renderer, such
		/// as its shader, is passed to it.
		/// </summary>
		public void SetNewTexture(int width, int height, params String[] texture)
		{
			TextureSpriteRenderer rend = new TextureSpriteRenderer(spriteHandler, texture);
			rend.SetSourceRectBounds(width, height);
			SpriteRenderer = rend;
			destRect.Width = width;
			destRect.Height = height;
			Width = width;
			Height = height;
			SpriteRenderer.loadTexture();
		}

		public void SetNewSingleTexture(String texture, int width, int height)
		{
			SetNewTexture(width, height, new[] { texture });
		}

		/// <summary>
		/// The directory is prefixed as-is with no separator added, and the passed array itself is
		/// modified.
		/// </summary>
		public void SetNewTexture(String directory, int width, int height, params String[] texture)
		{
			for (int i = 0; i < texture.Length; i++)
			{
				texture[i] = directory + texture[i];
			}
			TextureSpriteRenderer rend = new TextureSpriteRenderer(spriteHandler, texture);
			rend.SetSourceRectBounds(width, height);
			SpriteRenderer = rend;
			destRect.Width = width;
			destRect.Height = height;
			Width = width;
			Height = height;
			LoadTexture();
		}


		/// <summary>
		/// Unlike the other renderer-replacing overloads this one does not call LoadTexture.
		/// </summary>
		public void SetNewTexture(int width, int height, System.Collections.Generic.List<string> textureList)
		{
			var texArray = textureList.ToArray();
			var rend = new TextureSpriteRenderer(spriteHandler, texArray);
			rend.SetSourceRectBounds(width, height);
			SpriteRenderer = rend;
			destRect.Width = width;
			destRect.Height = height;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// A nonempty directory gets a trailing backslash, so "enemies" and "eye" become
		/// "enemies\eye"; the passed array is modified in place.
		/// </summary>
		public void AddTextures(Level level, String directory, params String[] texture)
		{
			if (directory != "" && directory.Last() != '\\')
				directory += "\\";
			for (int i = 0; i < texture.Length; i++)
			{
				texture[i] = directory + texture[i];
			}
			// Yields null when level is null or holds no swap for the current index, so the added
			// textures are then not recolored.
			var colorSwap = level?.ColorSwaps.GetMaybe(ColorSwap).OrElse(null);
			var rend = new TextureSpriteRenderer(spriteHandler, this.TexRenderer, colorSwap, texture);
			// Read before SpriteRenderer is replaced, so the size comes from the old renderer's
			// source rectangle.
			int w = TexRenderer.SourceRect.Width;
			int h = TexRenderer.SourceRect.Height;
			destRect.Width = w;
			destRect.Height = h;
			Width = w;
			Height = h;
			SpriteRenderer = rend;
		}

		/// <summary>
		/// Rebuilds the renderer with one name changed and reapplies the sprite's stored Width and
		/// Height; an index outside the list throws.
		/// </summary>
		public void ReplaceTexture(int index, String texture)
		{
			String[] oldTextures = TexRenderer.Texture;
			oldTextures[index] = texture;
			int oldWidth = this.Width;
			int oldHeight = this.Height;

			TextureSpriteRenderer rend =
				new TextureSpriteRenderer(spriteHandler, oldTextures);
			rend.SetSourceRectBounds(oldWidth, oldHeight);
			SpriteRenderer = rend;
			destRect.Width = oldWidth;
			destRect.Height = oldHeight;
			Width = oldWidth;
			Height = oldHeight;
			LoadTexture();
		}

		/// <summary>
		/// Assigning a non-null shader also loads its effect.
		/// </summary>
		public SpriteShader Shader
		{
			get { return TexRenderer.shader; }
			set
			{
				TexRenderer.shader = value;
				value?.LoadEffect();
			}
		}

		/// <summary>
		/// Integer division rounds odd sizes down: a 15×9 renderer gives origin (7, 4).
		/// </summary>
		public void setOriginMiddle()
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			SetOrigin(rend.Width / 2, rend.Height / 2);
		}

		public void SetOrigin(int x, int y)
		{
			origin = new Vector2(x, y);
		}

		public void SetOrigin(Vector2 newOrigin)
		{
			origin = newOrigin;
		}

		/// <summary>
		/// Bottom center, for sprites placed by their feet.
		/// </summary>
		public void setOriginBottom()
		{
			TextureSpriteRenderer rend = this.SpriteRenderer as TextureSpriteRenderer;
			SetOrigin(rend.Width / 2, rend.Height);
		}

		public void setOriginMidLeft()
		{
			var rend = this.TexRenderer;
			SetOrigin(0, rend.Height / 2);

		}
		public void setOriginMidRight()
		{
			var rend = this.TexRenderer;
			SetOrigin(rend.Width, rend.Height / 2);

		}

		/// <summary>
		/// Values are rounded to whole pixels when set, so the getter returns the rounded offset.
		/// </summary>
		public Vector2 Offset
		{
			get { return new Vector2(offsetX, offsetY); }
			set
			{
				offsetX = Utility.Round(value.X);
				offsetY = Utility.Round(value.Y);
			}
		}

		/// <summary>
		/// Utility.Random's result is added to the minimum and truncated to an int.
		/// </summary>
		public void SetRandomPosition(int minX, int maxX, int minY, int maxY)
		{
			X = (int)(minX + Utility.Random(maxX - minX));
			Y = (int)(minY + Utility.Random(maxY - minY));
		}

		/// <summary>
		/// Right and Bottom are X + Width and Y + Height.
		/// </summary>
		public void SetRandomPosition(Rectangle rect)
		{
			SetRandomPosition(rect.X, rect.Right, rect.Y, rect.Bottom);
		}

		/// <summary>
		/// Goes through SetScale, so the scale applies to the source rectangle's size.
		/// </summary>
		public void SetRandomScale(float minScale, float maxScale)
		{
			float finalScale = minScale + Utility.Random(maxScale - minScale);
			SetScale(finalScale);
		}
	}

	/// <summary>
	/// A pooled sprite: destroying it returns it to its pool, and Place prepares it for reuse.
	/// </summary>
	public class ReuseSprite : TextureSprite, IRecycler
	{
		/// <summary>
		/// An animator whose only added job is to requeue its sprite when the sprite is destroyed.
		/// </summary>
		private class SpriteRecycler : SpriteAnimator
		{
			private readonly ReuseSprite spr;

			public SpriteRecycler(SpriteHandler sprites, ReuseSprite spr) : base(sprites)
			{
				this.spr = spr;
			}

			public SpriteRecycler(Level level, ReuseSprite spr) : base(level)
			{
				this.spr = spr;
			}

			/// <summary>
			/// Base cleanup runs before the sprite is handed back to the pool.
			/// </summary>
			public override void OnDestroy(Sprite parent)
			{
				base.OnDestroy(parent);
				this.spr.Requeue();
			}
		}

		private readonly Pool<ReuseSprite> pool;

		/// <summary>
		/// Texture-name constructors load the texture immediately.
		/// </summary>
		public ReuseSprite(SpriteHandler sprites, Pool<ReuseSprite> pool, string textureName, int width, int height) : base(sprites, textureName, width, height)
		{
			this.pool = pool;
			this.AddAnimator(new SpriteRecycler(sprites, this));
			this.LoadTexture();
		}

		public ReuseSprite(Level level, Pool<ReuseSprite> pool, string textureName, int width, int height) : base(level.sprites, textureName, width, height)
		{
			this.pool = pool;
			this.AddAnimator(new SpriteRecycler(level, this));
			this.LoadTexture();
		}

		public ReuseSprite(Level level, Pool<ReuseSprite> pool, string[] texture, int width, int height) : base(level.sprites, texture, width, height)
		{
			this.pool = pool;
			this.AddAnimator(new SpriteRecycler(level, this));
			this.LoadTexture();
		}

		public ReuseSprite(Level level, Pool<ReuseSprite> pool, SpriteCreateInfo spriteInfo) : this(level, pool, spriteInfo.texture.ToArray(), spriteInfo.width, spriteInfo.height)
		{

		}

		/// <summary>
		/// Takes already loaded textures, so no LoadTexture call is made.
		/// </summary>
		public ReuseSprite(Level level, Pool<ReuseSprite> pool, int width, int height, params Texture2D[] textures) : base(level.sprites, textures, width, height)
		{
			this.pool = pool;
			this.AddAnimator(new SpriteRecycler(level, this));
		}

		public void Requeue()
		{
			this.pool.Requeue(this);
		}

		/// <summary>
		/// Resets every animator implementing IResettable and calls Place on every one implementing
		/// IRecycler, including nested pooled behavior.
		/// </summary>
		public void Place()
		{
			foreach (var animator in self.SpriteAnimators)
			{
				var resettable = animator as IResettable;
				resettable?.Reset();

				var recycler = animator as IRecycler;
				recycler?.Place();
			}
		}

		/// <summary>
		/// Always returns this sprite; assignments are ignored.
		/// </summary>
		public TextureSprite self
		{
			get { return this; }
			set { }
		}
	}

	/// <summary>
	/// Texture list and size used to build sprites; a plain string converts to it implicitly.
	/// </summary>
	public struct SpriteCreateInfo
	{
		public readonly string[] texture;
		public readonly int width;
		public readonly int height;

		/// <summary>
		/// Joins each name to the directory with one backslash unless the name starts with one; the
		/// passed array is modified, and an empty name throws.
		/// </summary>
		public SpriteCreateInfo(string directory, int width, int height, params string[] textures)
		{
			this.width = width;
			this.height = height;
			for (int i = 0; i < textures.Length; ++i)
			{
				var t = textures[i];
				textures[i] = t[0] == '\\' ? directory + t : directory + "\\" + t;
			}

			texture = textures;
		}

		public SpriteCreateInfo(string[] texture, int width, int height)
		{
			this.texture = texture;
			this.width = width;
			this.height = height;
		}

		public SpriteCreateInfo(string texture, int width, int height) : this(new string[] { texture }, width, height)
		{
		}

		/// <summary>
		/// Reads the size from the last '_' part, or from the one before when the last has no 'x':
		/// "enemy_32x24" gives 32×24 and "enemy_32x24_a" also gives 32×24; the whole string stays
		/// the texture name.
		/// </summary>
		public static implicit operator SpriteCreateInfo(string str)
		{
			var parts = str.Split('_');
			var last = parts.Last();

			int width, height;

			if (!last.Contains('x'))
			{
				var sizeParts = parts[parts.Length - 2].Split('x');
				width = sizeParts[0].AsInt();
				height = sizeParts[1].AsInt();
			}
			else
			{
				var sizeParts = last.Split('x');
				width = sizeParts[0].AsInt();
				height = sizeParts[1].AsInt();
			}

			return new SpriteCreateInfo(str, width, height);
		}
	}
}
