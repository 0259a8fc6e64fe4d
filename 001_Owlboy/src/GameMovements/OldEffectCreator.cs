/*
 * Keeps a fixed-size pool of particles for one sprite effect and places them on sprite layers on
 * request. A static Init registers the creator with the level's particle manager; if the manager
 * hands back a creator, that one is configured and returned instead. Init then sets the texture
 * names, sizes and pool limit and gives it empty pools. InitSystem must run next: it loads the
 * textures and fills the queue with maxParticles premade particles. The PutSpriteOnLayer overloads
 * take particles from the queue, position and place them, and track them as active until Requeue
 * returns them.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements
{
	public abstract class OldEffectCreator<T> : SpriteAnimator, IParticleSystem where T : IRecycler
	{
		protected string[] textureNames;
		protected Texture2D[] texture;
		protected int width, height;
		protected int maxParticles;

		protected Queue<T> particles;
		protected HashSet<T> activeParticles;

		protected OldEffectCreator(Level level) : base(level)
		{

		}

		protected static OldEffectCreator<TR> Init<TR>(OldEffectCreator<TR> effectCreator, string textureName, int width, int height, int maxParticles) where TR : IRecycler
		{
			return Init(effectCreator, new[] { textureName }, width, height, maxParticles);
		}

		protected static OldEffectCreator<TR> Init<TR>(OldEffectCreator<TR> effectCreator, int width, int height, int maxParticles, params string[] textureNames) where TR : IRecycler
		{
			return Init(effectCreator, textureNames, width, height, maxParticles);
		}

		protected static OldEffectCreator<TR> Init<TR>(OldEffectCreator<TR> effectCreator, string[] textureNames, int width, int height, int maxParticles) where TR : IRecycler
		{
			// When the manager returns a creator, every field below is written on that one and the
			// passed-in instance is dropped.
			var creator = effectCreator.TryGetExisting();
			if (creator.HasValue)
				effectCreator = creator.Value;

			effectCreator.textureNames = textureNames;
			effectCreator.maxParticles = maxParticles;
			effectCreator.width = width;
			effectCreator.height = height;

			// The slots stay null until InitSystem loads each named texture into them.
			effectCreator.texture = new Texture2D[textureNames.Length];

			effectCreator.particles = new Queue<TR>();
			effectCreator.activeParticles = new HashSet<TR>();

			return effectCreator;
		}

		protected Option<OldEffectCreator<T>> TryGetExisting()
			=> (OldEffectCreator<T>)_spriteHandler.ParticleManager.AddParticleSystem(this);
		
		/// <summary>
		/// Counts only particles still waiting in the pool; placed ones are not included.
		/// </summary>
		public bool HasMore => particles.Count > 0;

		public override bool Equals(object obj)
		{
			var ec = obj as OldEffectCreator<T>;
			if (ec == null)
				return false;

			if (ec == this)
				return true;

			// Two distinct creators count as equal only when they have the same runtime type and
			// their name arrays hold the same names in the same order.
			if (ec.GetType() == GetType() && textureNames.SequenceEqual(ec.textureNames))
				return true;

			return false;
		}

		protected TextureSprite GetTextureSprite(int i)
		{
			var sprite = new TextureSprite(_spriteHandler, textureNames[i], width, height);
			// Points the renderer at this creator's texture array, so every sprite built here
			// shares the textures InitSystem loads.
			sprite.TexRenderer._texture = new TextureSpriteRenderer.TextureCollection(sprite.TexRenderer, texture);

			return sprite;
		}
		protected TextureSprite GetTextureSprite()
		{
			var sprite = new TextureSprite(_spriteHandler, textureNames, width, height);
			sprite.TexRenderer._texture = new TextureSpriteRenderer.TextureCollection(sprite.TexRenderer, texture);

			return sprite;
		}

		public virtual void InitSystem()
		{
			for (int i = 0; i < textureNames.Length; i++)
				texture[i] = TextureHandler.GetTexture(textureNames[i], CurrentLoadHandle);

			// This is the only place the pool grows, so at most maxParticles particles can be
			// handed out before some are requeued.
			for (int i = 0; i < maxParticles; i++)
			{
				var part = PremakeParticle();
				particles.Enqueue(part);
			}
		}

		protected abstract T PremakeParticle();

		public Option<T> GetSprite(System.Action<T> fn)
		{
			var getSprite = GetSprite();
			// The callback runs only when the pool had a particle to give.
			getSprite.Try(fn.Invoke);

			return getSprite;
		}

		public void Requeue(T particle)
		{
			particles.Enqueue(particle);
			// Removing a particle that was never placed, for example one taken through
			// GetSprite(fn), changes nothing.
			activeParticles.Remove(particle);
		}

		protected virtual Option<T> GetSprite()
		{
			if (particles.Count == 0)
				return Option<T>.None;

			var particle = particles.Dequeue();
			// Each particle is recovered as it leaves the queue, before any caller positions it.
			particle.self.Recover();

			return particle;
		}

		public virtual Option<T> PutSpriteOnLayer(int x, int y, SpriteList layer)
		{
			var getSprite = GetSprite();

			if (getSprite.HasValue)
			{
				var particle = getSprite.Value;

				var sprite = particle.self;
				sprite.SetPosition(x, y);
				sprite.Layer = layer;

				// Place runs only after the position and layer are set.
				particle.Place();

				activeParticles.Add(particle);
			}

			return getSprite;
		}

		public virtual Option<T> PutSpriteOnLayer(Vector2 pos, SpriteList layer)
			=> PutSpriteOnLayer((int)pos.X, (int)pos.Y, layer);

		public List<T> PutSpriteOnLayer(Rectangle withinArea, SpriteList layer, int amount)
		{
			var result = new List<T>();

			for(int i = 0; i < amount; i++)
			{
				// Each particle gets its own random offset from the area's corner. When the pool
				// runs dry, later calls add nothing, so the list can hold fewer than amount.
				var x = withinArea.X + Utility.Randomize(withinArea.Width);
				var y = withinArea.Y + Utility.Randomize(withinArea.Height);

				PutSpriteOnLayer(x, y, layer).Try(result.Add);
			}

			return result;
		}

		public List<T> PutSpriteOnLayer(Vector2 pos, SpriteList layer, int amount)
		{
			var result = new List<T>();

			// Every particle in this batch starts at the same point.
			for (int i = 0; i < amount; i++)
				PutSpriteOnLayer(pos, layer).Try(result.Add);

			return result;
		}

		public Option<T> PutSpriteOnLayer(Rectangle withinArea, SpriteList layer)
		{
			var x = withinArea.X + Utility.Randomize(withinArea.Width);
			var y = withinArea.Y + Utility.Randomize(withinArea.Height);

			return PutSpriteOnLayer(x, y, layer);
		}

		/// <summary>
		/// Works like the rectangle overload with the area given as separate values, and places one
		/// particle by default.
		/// </summary>
		public List<T> PutSpriteOnLayer(int x, int y, int w, int h, SpriteList layer, int amount = 1)
		{
			var result = new List<T>();

			for (int i = 0; i < amount; i++)
			{
				var nx = (x + Utility.Randomize(w));
				var ny = (y + Utility.Randomize(h));

				PutSpriteOnLayer(nx, ny, layer).Try(result.Add);
			}

			return result;
		}
	}
}
