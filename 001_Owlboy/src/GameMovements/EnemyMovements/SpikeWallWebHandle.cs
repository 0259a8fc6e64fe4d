/*
 * Makes a grapple anchor for a SpikeWallBase. The anchor rides with the wall at a fixed polar
 * offset until the hero's web pulls it, then reports IsPulled, which the wall counts to pick its
 * sliding speed and limit. The wall turns it on with Appear and off with Dissapear. If the hero
 * picks it up, it vanishes and leaves debris.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class SpikeWallWebHandle : PickUpItem
	{
		public Vector2 moveVector { get; private set; }

		public bool IsPulled { get; private set; }

		/// <summary>
		/// Starts neither pullable nor pickable until Appear. Gravity detectors are computed but
		/// gravity stays off. The 48×48 collision box is centered on the middle origin.
		/// </summary>
		public SpikeWallWebHandle(Level level, TextureSprite self, Vector2 moveVector, SpikeWallBase spikeWall) : base(level, self, null, 0, 0, -1, false, 0)
		{
			this.moveVector = moveVector;
			this.spikeWall = spikeWall;
			self.spriteID = "WebHandle" + GameInfo.UniqueSpriteId;
			self.zOrder = 1000000;
			self.SetNewTexture("Levels\\MolstromsCabin\\AnchorPoint\\", 25, 25, new string[]
			{
				"blank",
				"appear_strip5",
				"dissapear_strip4",
				"webbed"
			});
			self.CreateAnimations(level, 4, true, null);
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
			self.DefineAnimation(5, 0, 0, 0.06f, -1, "", null);
			self.DefineAnimation(4, 0, 0, 0.06f, 0, "", null);
			self.DefineAnimation(1, 0, 0, 0.1f, -1, "", null);
			self.setOriginMiddle();
			self.SetCollisionDefinition(-24, -24, 48, 48);
			this.grav.RecalculateDetectors(self, 0);
			this.grav.active = false;
			this.canPull = false;
			level.AddToPickupList(self);
			level.interactiveObjectList.Add(this);
		}

		public override void Update(Sprite parent)
		{
			if (!this.active)
			{
				return;
			}
			base.Update(parent);
		}

		/// <summary>
		/// Once pulled, the handle stops following the wall. moveVector is (distance, direction),
		/// and the wall angle is added to the direction.
		/// </summary>
		public void UpdatePos(float angleOffset)
		{
			if (!this.IsPulled)
			{
				Vector2 pos = this.spikeWall.self.Pos + Geometry.ToVector(this.moveVector.X, this.moveVector.Y + this.spikeWall.self.angle);
				this.self.SetPosition(pos);
				this.self.angle = this.spikeWall.self.angle + angleOffset;
				this.self.Offset = this.spikeWall.self.Offset;
			}
		}

		/// <summary>
		/// Clears IsPulled so a handle pulled earlier is not counted again until the web pulls it
		/// anew.
		/// </summary>
		public void Appear()
		{
			this.IsPulled = false;
			base.CanBePickedUp = true;
			this.canPull = true;
			this.self.Visible = true;
			this.self.Animator.setAnimation(1);
		}

		public void Dissapear()
		{
			this.canPull = false;
			base.CanBePickedUp = false;
			this.IsPulled = false;
			this.self.Animator.setAnimation(2);
		}

		public override bool CanPull
		{
			get
			{
				return this.canPull;
			}
			set
			{
				this.canPull = value;
			}
		}

		public override Option<Vector2> GrapplePoint
		{
			get
			{
				return this.self.CenterPos;
			}
		}

		/// <summary>
		/// Only this sets IsPulled; WebRelease leaves it set, so the wall keeps counting the handle
		/// until Appear or Dissapear clears it.
		/// </summary>
		public override void WebPull(TwigWebAnchor web)
		{
			this.IsPulled = true;
			this.WebAnchor = web;
		}

		public override void WebHit(ref Vector2 pos)
		{
		}

		public override void WebRelease()
		{
		}

		/// <summary>
		/// Hides and disables the handle and spawns a separate debris sprite at its center, but
		/// leaves IsPulled as it was. Always returns false.
		/// </summary>
		public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = default(bool?))
		{
			this.level.effects.CreateSmallExplosion(this.self.CenterPos, this.self.Layer, 0f, -1f);
			this.self.Visible = false;
			this.canPull = false;
			base.CanBePickedUp = false;
			AudioManager.PlaySound("SpikeWallWebHandlePickUpByHero", "knifeHit");
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Levels\\MolstromsCabin\\AnchorPoint\\idle", 25, 25, this.self.CenterPos, this.self.Layer);
			HandleDebris handleDebris = new HandleDebris(this.level, textureSprite);
			handleDebris.AddTo(textureSprite);
			handleDebris.Reset();
			return false;
		}

		private SpikeWallBase spikeWall;
	}
}
