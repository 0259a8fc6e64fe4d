using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class SpikesMolstromTop : SpriteAnimator
	{
		public SpikesMolstromTop(Level level, TextureSprite self, RoomMolstrom molstromRoom) : base(level, self)
		{
			self.CreateAnimations(level, 1, false, null);
			self.DefineAnimation(2, 0, 0, 0f, 0, "", null);
			this.spikeList = new TextureSprite[27];
			this.spikesPositions = new Vector2[27];
			// With startIndex 1 and 26 offsets, slots 1 to 25 are filled and slots 0 and 26 stay
			// null, which is why the loops check for null.
			this.AddSpike(-216, 1, new int[]
			{
				0,
				18,
				18,
				17,
				19,
				18,
				17,
				19,
				19,
				17,
				18,
				18,
				18,
				18,
				18,
				17,
				19,
				18,
				18,
				18,
				18,
				18,
				18,
				18,
				19,
				19
			});
			for (int i = 0; i < 27; i++)
			{
				if (this.spikeList[i] != null)
				{
					this.spikeList[i].zOrder = 1000000;
					this.spikeList[i].SetNewTexture("Levels\\MolstromsCabin\\SingleSpike\\", 35, 11, new string[]
					{
						"spikeBlank",
						"spikeAppear_strip4_2",
						"spikeDissapear_strip4"
					});
					this.spikeList[i].CreateAnimations(level, 3, true, null);
					this.spikeList[i].DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
					this.spikeList[i].DefineAnimation(4, 0, 0, 0.06f, 2, "", null);
					this.spikeList[i].DefineAnimation(4, 0, 0, 0.1f, 0, "", null);
					this.spikeList[i].setOriginMiddle();
					// Spikes point at 90°; Update keeps that relative to the sprite's angle.
					this.spikeList[i].angle = 90.ToRadians();
					float distance = Geometry.PointDistance(self.X, self.Y, this.spikeList[i].X, this.spikeList[i].Y);
					float direction = Geometry.PointDirection(self.X, self.Y, this.spikeList[i].X, this.spikeList[i].Y);
					this.spikesPositions[i] = new Vector2(distance, direction);
					molstromRoom.spikeAnims.Add(this.spikeList[i].Animator);
				}
			}
		}

		/// <summary>
		/// true passes -1 where false passes 2 in the same argument; the value 2 matches the
		/// constructor's definition of animation 1.
		/// </summary>
		public void SetSpikesFall(bool fall)
		{
			if (fall)
			{
				TextureSprite[] array = this.spikeList;
				for (int i = 0; i < array.Length; i++)
				{
					TextureSprite textureSprite = array[i];
					if (textureSprite != null)
					{
						TextureSpriteAnimator animator = textureSprite.GetAnimator<TextureSpriteAnimator>();
						animator.setAnimationDetails(1, 4, 0, 0, 0.06f, -1, "", 0, null);
					}
				}
				return;
			}
			TextureSprite[] array2 = this.spikeList;
			for (int j = 0; j < array2.Length; j++)
			{
				TextureSprite textureSprite2 = array2[j];
				if (textureSprite2 != null)
				{
					TextureSpriteAnimator animator2 = textureSprite2.GetAnimator<TextureSpriteAnimator>();
					animator2.setAnimationDetails(1, 4, 0, 0, 0.06f, 2, "", 0, null);
				}
			}
		}

		/// <summary>
		/// offsetX accumulates, so slot i sits at offsetX plus offsetList[0..i-1]. Slot 1 is at
		/// -216, slot 2 at -198 and slot 3 at -180, all at Y - 147 relative to the sprite.
		/// </summary>
		private void AddSpike(int offsetX, int startIndex, params int[] offsetList)
		{
			for (int i = startIndex; i < offsetList.Length; i++)
			{
				offsetX += offsetList[i - 1];
				this.spikeList[i] = TextureSprite.CreateSprite(this.level, "Levels\\MolstromsCabin\\SingleSpike\\spr_WallSpike_35x11", 35, 11, this.self.X + offsetX, this.self.Y - 147, this.self.Layer, true);
			}
		}

		public override void Update(Sprite parent)
		{
			// Spikes are repositioned before base.Update, using the offsets captured in the
			// constructor.
			for (int i = 0; i < 27; i++)
			{
				if (this.spikeList[i] != null)
				{
					Vector2 vec = new Vector2(this.self.X, this.self.Y);
					Geometry.MoveInDirection(ref vec, this.spikesPositions[i].X, this.spikesPositions[i].Y + this.self.angle);
					this.spikeList[i].SetPosition(vec);
					this.spikeList[i].angle = this.self.angle + 90.ToRadians();
				}
			}
			base.Update(parent);
		}

		private TextureSprite[] spikeList;

		private Vector2[] spikesPositions;
	}
}
