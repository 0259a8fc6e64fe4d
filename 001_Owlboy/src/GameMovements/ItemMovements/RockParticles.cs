/*
 * A fixed-size pool of rock sprites. The constructor builds maxParticles rocks with animations and
 * a rock movement, registers them in rockList and the layer, deactivates them and queues them as
 * free. CreateNewParticle hands out a free rock at a position, activates it and resets its
 * DisposableItem. Update returns each active rock whose DisposableItem reports Destroyed to the
 * queue. When the pool is empty, CreateNewParticle returns null, so callers must handle that.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.ItemMovements
{
    public class RockParticles : SpriteAnimator
	{
		private int amountOfRocks;
	    private Queue<TextureSprite> freeParticles;
        
        private TextureSprite[] allParticles;
        /// <summary>
        /// Indexed like allParticles, so movement[i] is the DisposableItem of allParticles[i].
        /// </summary>
        private DisposableItem[] movement;

        public RockParticles(SpriteHandler sprites, SpriteList currentLayer, int maxParticles, SortedList<string, Sprite> rockList,
                        Tile[,] collisionMap, CameraMovement camera, Sprite hero, SortedList<string, Sprite> enemList, 
                        SortedList<string,Sprite> obstacles, ShadowRenderer shadowRenderer)
            : base(sprites)
		{
		    amountOfRocks = maxParticles;
		    allParticles = new TextureSprite[maxParticles];
		    freeParticles = new Queue<TextureSprite>(maxParticles);
		    movement = new DisposableItem[maxParticles];

			for (int i = 0; i < maxParticles; ++i)
			{
				var rock = new TextureSprite(sprites, "Rock");
				// rockList is a SortedList, and its Add throws on a duplicate key, so these IDs
				// must not already be in the list.
				rock.spriteID = "createdRock" + i;
				rock.Height = 21;
                var renderer = rock.SpriteRenderer as TextureSpriteRenderer;
                renderer.SetSourceRectPos(0, 0);
				renderer.Width = 23;
				renderer.Height = 21;
				rock.SetDestinationRectWidth(23);
				rock.SetDestinationRectHeight(21);
				rock.setOriginBottom();

				rockList.Add(rock.spriteID, rock);
                rock.addListSubscription(rockList);

                AnimationCreator.CreateRockAnims(_spriteHandler, rock);

				MovementCreator.CreateRockMovement(rock, null, true, true, shadowRenderer);
				// Depends on CreateRockMovement having attached a DisposableItem to the rock;
				// Update reads Destroyed from it.
				movement[i] = rock.GetAnimator<DisposableItem>();

				currentLayer.AddSprite(rock);

				// Rocks start inactive and free; CreateNewParticle activates them one at a time.
				rock.Active = false;
				allParticles[i] = rock;
				freeParticles.Enqueue(allParticles[i]);

				currentLayer.AddSprite(allParticles[i]);
			}

			active = true;
		}

		public TextureSprite CreateNewParticle(int x, int y)
		{
			if (freeParticles.Count > 0)
			{
				TextureSprite s = freeParticles.Dequeue();
				s.Active = true;
				s.X = x;
				s.Y = y;

                foreach (var spriteAnimator in s.SpriteAnimators)
                {
                    var disposable = spriteAnimator as DisposableItem;
                    if (disposable != null)
                    {
                        // Clears Destroyed so that Update does not send the rock straight back to
                        // the pool.
                        disposable.Reset();
                    }
                }

                return s;
			}

		    return null;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
                for (int i=0; i<allParticles.Length; ++i)
				{
					// Checking Active as well keeps a rock that has already been returned from
					// being queued twice, since its Destroyed flag stays set until reuse.
					if (allParticles[i].Active && movement[i].Destroyed)
					{
						allParticles[i].Active = false;
						freeParticles.Enqueue(allParticles[i]);
					}
				}
			}
		}
	}
}
