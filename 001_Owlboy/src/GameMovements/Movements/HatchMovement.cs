/*
 * A hatch rotates between 180 and 250 degrees and can be pulled by a twig web. When free, it
 * swings back to the angle it was placed at, speeding up by 0.02 degrees per update to at most 3.
 * When a complete web holds it, it turns at a steady 3 degrees per update to face the web's
 * source. It also carries the web anchor around with it so the anchor stays at the same distance.
 * On every update, eight obstacle boxes are laid along the hatch's current angle. TangleInWeb
 * attaches a web anchor and records the anchor's distance and direction for that carrying.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using System;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// hatch movement where it can be hit by web
	/// </summary>
	public class HatchMovement : SpriteAnimator, IWebAttachable
	{
		Gravity grav;

		bool attached;
		float webDistance;
		float webAngle;
		TwigWebAnchor _twigAnchor;

		/// <summary>
		/// These are the rotation limits in degrees, converted to radians each time they are
		/// applied.
		/// </summary>
		private float minAngle = 180f;
		private float maxAngle = 250f;

		private float offsetX;
		private float originalAngle;
		private float anglePerStep;

		public HatchMovement(Level level, TextureSprite self, Gravity grav)
		: base(level, self)
		{
			this.grav = grav;
			self.zOrder = -100000;
			
			originalAngle = self.angle;
			targetAngle = originalAngle;
		}

		/// <summary>
		/// The constructor overwrites the -1 with the placed angle, because field initializers run
		/// first.
		/// </summary>
		private float targetAngle = -1f;

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// An attached web that is not yet complete leaves the hatch on the free-swing path
			// toward its last target.
			if (attached && _twigAnchor.webController != null && _twigAnchor.webController.webIsComplete)
			{
				// A deleted anchor frees the hatch: the target goes back to the placed angle, and
				// the swing restarts from rest.
				if (_twigAnchor.self.ShouldDelete())
				{
					attached = false;
					targetAngle = originalAngle;
					_twigAnchor = null;
					anglePerStep = 0;
				}
				else
				{
					var source = _twigAnchor.webController.self;
					// The target points from the hatch toward the web's source, found as the
					// source-to-hatch direction plus 180 degrees.
					targetAngle = Geometry.PointDirection(source.X, source.Y, self.X, self.Y);
					targetAngle += Utility.ToRadians(180);
					if (parent.angle < targetAngle)
					{
						parent.angle += Utility.ToRadians(3);
						if (parent.angle >= targetAngle)
						{
							parent.angle = targetAngle;
							CreateLandEffect();
							anglePerStep = 0;
						}
					}
					if (parent.angle > targetAngle)
					{
						parent.angle -= Utility.ToRadians(3);
						if (parent.angle <= targetAngle)
						{
							parent.angle = targetAngle;
							CreateLandEffect();
							anglePerStep = 0;
						}
					}

					if (parent.angle > Utility.ToRadians(maxAngle))
					{
						parent.angle = Utility.ToRadians(maxAngle);
					}

					if (parent.angle < Utility.ToRadians(minAngle))
					{
						parent.angle = Utility.ToRadians(minAngle);
					}

					// position
					_twigAnchor.pos.X = (float)(self.X + webDistance * Math.Cos(parent.angle + webAngle));
					_twigAnchor.pos.Y = (float)(self.Y + webDistance * Math.Sin(parent.angle + webAngle));
					// The sprite coordinates are truncated to integers, while pos keeps the
					// fractional position.
					_twigAnchor.self.X = (int)_twigAnchor.pos.X;
					_twigAnchor.self.Y = (int)_twigAnchor.pos.Y;
				}
			}
			else
			{
				if (parent.angle < targetAngle)
				{
					// The step grows by 0.02 degrees each update, so from rest a 30-degree swing
					// takes about 54 updates, since 0.02·n(n+1)/2 ≈ 30.
					anglePerStep += 0.02f;
					if (anglePerStep > 3)
					{
						anglePerStep = 3;
					}
					parent.angle += Utility.ToRadians(anglePerStep);
					if (parent.angle >= targetAngle)
					{
						parent.angle = targetAngle;
						CreateLandEffect();
						anglePerStep = 0;
					}
				}
				if (parent.angle > targetAngle)
				{

					anglePerStep -= 0.02f;
					if (anglePerStep < -3)
					{
						anglePerStep = -3;
					}
					parent.angle += Utility.ToRadians(anglePerStep);
					if (parent.angle <= targetAngle)
					{
						parent.angle = targetAngle;
						CreateLandEffect();
						anglePerStep = 0;
					}
				}

				if (parent.angle > Utility.ToRadians(maxAngle))
				{
					parent.angle = Utility.ToRadians(maxAngle);
				}

				if (parent.angle < Utility.ToRadians(minAngle))
				{
					parent.angle = Utility.ToRadians(minAngle);
				}
			}

			// collision
			self.ObstacleCollisionList[0].X = -16 + (int)(0 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[0].Y = -16 + (int)(0 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[1].X = -16 + (int)(16 * 2 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[1].Y = -16 + (int)(16 * 2 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[2].X = -16 + (int)(16 * 4 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[2].Y = -16 + (int)(16 * 4 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[3].X = -16 + (int)(16 * 6 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[3].Y = -16 + (int)(16 * 6 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[4].X = -16 + (int)(16 * 8 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[4].Y = -16 + (int)(16 * 8 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[5].X = -16 + (int)(16 * 10 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[5].Y = -16 + (int)(16 * 10 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[6].X = -16 + (int)(16 * 12 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[6].Y = -16 + (int)(16 * 12 * Math.Sin(parent.angle));
			self.ObstacleCollisionList[7].X = -16 + (int)(16 * 14 * Math.Cos(parent.angle));
			self.ObstacleCollisionList[7].Y = -16 + (int)(16 * 14 * Math.Sin(parent.angle));
		}

		public void TangleInWeb(TwigWebAnchor _webAnchor)
		{
			// Any web already holding the hatch is destroyed first, so only one web holds it at a
			// time.
			if (attached && _twigAnchor != null)
			{
				_twigAnchor.webController.DestroyThisWeb();
				_twigAnchor.webController.self.destroy();
			}

			attached = true;
			_twigAnchor = _webAnchor;
			Vector2 v = _webAnchor.pos;
			webDistance = Geometry.PointDistance(v.X, v.Y, self.X, self.Y);
			webAngle = Geometry.PointDirection(v.X, v.Y, self.X, self.Y);
		}

		public bool Tangleable
		{
			get
			{
				return true;
			}
		}

		private void CreateLandEffect()
		{
		}
	}
}
