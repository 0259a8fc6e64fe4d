/*
 * Lifetime timer for a PickUpItem. Once the item has been thrown, it counts updates while the item
 * is neither picked up nor flying inside the camera view. When the count passes the limit, an
 * ordinary item fades out and is destroyed. A pooled particle instead fades its alpha to zero,
 * hides, sets Destroyed and resets its state. RockParticles polls Destroyed to take rocks back,
 * and Reset clears the flag when a rock is reused.
 */
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
	public class DisposableItem : SpriteAnimator
	{
		private PickUpItem currentItem;
		private int secondsToLive;
        private bool hasBeenThrown;
		
        private int currentTime;
		
        private bool isParticle;

	    /// <summary>
	    /// Set only on the particle path, after the fade ends. Stays true until Reset is called.
	    /// </summary>
	    public bool Destroyed;

        public DisposableItem(SpriteHandler spriteHandler, PickUpItem currentItem, int secondsToLive, bool isParticle)
			: base(spriteHandler)
		{
			active = true;

			this.currentItem = currentItem;
			// Stored in updates at 60 per second, e.g. 5 seconds becomes 300.
			this.secondsToLive = secondsToLive * 60;
            this.isParticle = isParticle;

			currentTime = 0;
            hasBeenThrown = false;

            Destroyed = false;
		}

        public void Reset()
        {
            Destroyed = false;
        }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				if (currentTime < secondsToLive)
				{
					parent.Visible = true;
				}

				// Counting begins only after a throw has been seen. hasBeenThrown is set at the
				// end of Update, so the timer starts on the following update.
				if (hasBeenThrown && !currentItem.IsPickedUp)
				{
                     // A thrown item still flying inside the camera bounds does not age.
                     bool isFlyingInView = (currentItem.EnemyThrown || currentItem.PlayerThrown) &&
                         _spriteHandler.Camera.GetOverallBoundingBox().Intersects(parent.collisionRect);

                     if (!isFlyingInView)
                     {
                        ++currentTime;
					    // The limit is passed when currentTime reaches secondsToLive + 1. Every
					    // update after that runs the fade branch and returns early.
					    if (currentTime > secondsToLive)
					    {
						    if (!isParticle)
						    {
							    FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.1f, parent);
							    parent.AddAnimator(fade);
							    active = false;
							    currentItem.active = false;
						    }
						    else
						    {
							    currentItem.active = false;
							    if (parent.Alpha > 0)
							    {
								    // Alpha drops by 0.1 per update, so a fully opaque particle
								    // fades out in about ten updates.
								    parent.Alpha -= 0.1f;
							    }
							    else
							    {
								    parent.Visible = false;
								    Destroyed = true;

								    // Alpha, timer and throw flag are reset so the pooled sprite
								    // starts fresh the next time it is handed out.
								    parent.Alpha = 1;
                                    currentTime = 0;
                                    hasBeenThrown = false;
							    }
						    }
						    return;
					    }
                     }
				}

				if (!hasBeenThrown)
				{
					if (currentItem.EnemyThrown || currentItem.PlayerThrown)
					{
						hasBeenThrown = true;
					}
				}
			}
		}
	}
}
