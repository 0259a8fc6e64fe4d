/*
 * Moves a sprite along a Bezier path in a loop. The ratio grows by 0.02 each frame, so a full pass
 * takes 50 frames. At the end it snaps to endpoint Q4 and restarts from 0. The ratio passed to
 * SetPathAndSpeed is only the starting point. Nothing moves until a path is set.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Steamworks;

namespace Owlboy.GameMovements.EnemyMovements
{
    internal class FollowPath : SpriteAnimator
	{
		public FollowPath(Level level, TextureSprite self) : base(level, self)
		{
		}

		public void SetPathAndSpeed(BezierPath path, float ratio)
		{
			this.path = path;
			this.ratio = ratio;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!this.active)
			{
				return;
			}
			if (!this.path.HasValue)
			{
				return;
			}
			this.ratio += 0.02f;
			BezierPath bezierPath = this.path.Value;
			Vector2 pos = bezierPath.PositionAt(this.ratio);
			if (this.ratio >= 1f)
			{
				pos = this.path.Value.Q4;
				this.ratio = 0f;
			}
			self.SetPosition(pos);
		}

		private Option<BezierPath> path;

		private float ratio;
    }
}
