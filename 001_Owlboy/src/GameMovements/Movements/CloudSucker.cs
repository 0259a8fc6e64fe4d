/*
 * Pulls cloud particles from its first defined rectangle toward its own position every third tick,
 * but only while no plug is attached. Each tick it also looks for a plug overlapping its second
 * rectangle or its own collision box. It attaches the first free plug it finds, snaps that plug to
 * its position and angle, and lowers an optional audio area's multiplier to 0.6. Picking the plug
 * up releases it and restores the multiplier to 1. LoadAdditionalContent has to run before Update,
 * because it builds the plug list and resolves the audio area. CreateCloudSuckEffect makes a
 * one-off burst of particles over a given cloud.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class CloudSucker : SpriteAnimatorInteractive
	{
		PickupPlug currentPlug;
		List<Sprite> plugList;
		Pool<ReuseSprite> cloudParticles;
		readonly Option<string> mSoundSpriteName;
		Option<AudioDistanceArea> mAudioArea;

		public bool IsBlocked => currentPlug != null;

		public CloudSucker(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			// The pool is looked up by the key "cloudParticles" in the level's shared pools, so
			// other users of that key draw from the same 75 particles.
			cloudParticles = level.sharedPools.Get("cloudParticles", 75, level.effects.PremakeCloudParticle);

			// Rectangle 0 is where ambient particles spawn and rectangle 1 is where plugs are
			// detected; Update and UpdatePlugs index both directly.
			if(self.definedRectangles.Count < 2)
				throw new ArgumentException("Define a suck rect and a checkForPlugs rect");

			// The optional first argument names a stored sprite whose AudioDistanceArea is
			// resolved later, in LoadAdditionalContent.
			mSoundSpriteName = Option.GetMaybe(args, 0);
		}

		public CloudSucker(Level level, TextureSprite self) : this(level, self, null)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			plugList = new List<Sprite>();
			var pickUpObjectList = level.pickUpObjectList;
			foreach (var spr in pickUpObjectList.Values) 
			{
				var s = spr as TextureSprite;

				// Plugs are recognised only by these two texture paths; a pickup with any other
				// texture is never considered.
				if(s.Texture == @"levels\level2\plug_40x30_strip6" || s.Texture == @"levels\level2\plugbrick_40x30")
					plugList.Add(s);
			}

			if (mSoundSpriteName.HasValue)
			{
				var soundSpriteName = mSoundSpriteName.Value;
				mAudioArea = level.storedSprites[soundSpriteName].MustGetAnimator<AudioDistanceArea>();
			}

			UpdatePlugs(self);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if(!active)
				return;

			// Ambient particles spawn every third level tick while unplugged; if the pool has no
			// particle to give, that tick is skipped.
			if(currentPlug == null && level.ticks % 3 == 0)
			{
				Rectangle srcRect = self.definedRectangles[0];
				int x = srcRect.X + Utility.Randomize(srcRect.Width);
				int y = srcRect.Y + Utility.Randomize(srcRect.Height);
				var option = cloudParticles.PlaceParticle(x, y, level.spriteLayer);
				if(option.HasValue)
				{
					var reuseSprite = option.Value;
					var cloudParticle = reuseSprite.MustGetAnimator<CloudParticle>();
					var cloudAngle = 2 + Utility.Randomize(1f);
					// Each particle's direction points from where it spawned toward the sucker, so
					// particles drift inward at a speed of 2 plus a random part.
					var dir = Owlboy.ScreenManagement.GeometryExtensions.PointDirection(reuseSprite.self, self);
					var cloudVelocity = Geometry.ToVector(cloudAngle, dir);
					// Ambient particles fade in; the burst particles in CreateCloudSuckEffect
					// appear at once.
					cloudParticle.StartFadeIn(0.05f);
					cloudParticle.SetFriction(0, 0);
					cloudParticle.SetVelocity(cloudVelocity, 0);
					cloudParticle.SetRotateSpeed(Geometry.Rad(10f + Utility.Randomize(10f)));
				}
			}

			UpdatePlugs(self);
		}

		void UpdatePlugs(TextureSprite parent)
		{
			//update current plug
			if(currentPlug != null)
			{
				// The attached plug is moved onto the sucker every tick, so it follows the sucker
				// if the sucker moves or rotates.
				currentPlug.self.X = self.X;
				currentPlug.self.Y = self.Y;
				currentPlug.self.angle = self.angle;

				if(currentPlug.IsPickedUp) //destroy the plug when the object is picked up
				{
					currentPlug.SetPlug(false);
					currentPlug = null;
					if(mAudioArea.HasValue)
					{
						mAudioArea.Value.multiplier = 1f;
					}
				}
			}

			//try to find a new plug if there isn't one
			if(currentPlug != null)
				return;
			
			Rectangle checkRect = self.definedRectangles[1];
			foreach(Sprite spr in plugList)
			{
				if(checkRect.Intersects(spr.collisionRect) || self.collisionRect.Intersects(spr.collisionRect))
				{
					var resultOption = spr.TryGetAnimator<PickupPlug>();
					if(resultOption.HasValue)
					{
						var result = resultOption.Value;
						// Finding a plug that is being carried ends the search for this tick, so
						// plugs later in the list are not tried until the next Update.
						if(result.IsPickedUp)
							break;
						currentPlug = result;
						currentPlug.SetPlug(true);

						// With no audio area, the loop ends with the plug already attached, which
						// is the same outcome as the return below.
						if(!mAudioArea.HasValue)
							break;
						mAudioArea.Value.multiplier = 0.6f;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Tries to place 30 particles at random points in the cloud's collision rectangle, each
		/// aimed at the sucker; it places fewer when the pool runs out.
		/// </summary>
		public void CreateCloudSuckEffect(TextureSprite sprCloud)
		{
			//create suckeffects
			for(int i = 0; i < 30; i++)
			{
				Rectangle cr = sprCloud.collisionRect;
				int x = cr.X + Utility.Randomize(cr.Width);
				int y = cr.Y + Utility.Randomize(cr.Height);

				var option = cloudParticles.PlaceParticle(x, y, level.spriteLayer);
				if(option.HasValue)
				{
					var reuseSprite = option.Value;
					var cloudParticle = reuseSprite.MustGetAnimator<CloudParticle>();
					var cloudAngle = 2 + Utility.Randomize(1f);
					var dir = Owlboy.ScreenManagement.GeometryExtensions.PointDirection(reuseSprite.self, self);
					var cloudVelocity = Geometry.ToVector(cloudAngle, dir);
					cloudParticle.SetFriction(0, 0);
					cloudParticle.SetVelocity(cloudVelocity, 0);
					cloudParticle.SetRotateSpeed(Geometry.Rad(10f + Utility.Randomize(10f)));
				}
			}
		}
	}
}
