/*
 * Builds the right spike wall as a mirror of the left one. It uses the same fifteen-spike layout
 * and two handles, but built 245 px to the right with spikes turned 180°, and it slides toward a
 * point 410 px opposite its angle. Fall angles -90 and 270 are the two rounded-degree forms of one
 * direction, because % 360 keeps the sign. The back wall stays on the wall's own position, and
 * spikes and handles use a 180° angle offset.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class SpikesMolstromRight : SpikeWallBase
	{
		public SpikesMolstromRight(Level level, TextureSprite self, RoomMolstrom room, MolstromBattle _molstromBattle) : base(level, self, room, _molstromBattle)
		{
			self.SetNewTexture("Levels\\MolstromsCabin\\WallSpikesRight\\", 136, 337, new string[]
			{
				"spr_SpikesRight_136x337",
				"appear_strip4",
				"retract_strip4"
			});
			this.sprBack = TextureSprite.CreateSprite(level, "Levels\\MolstromsCabin\\WallSpikesRight\\wall_512x337", 512, 337, self.X, self.Y, self.Layer, true);
			this.sprBack.origin = self.origin;
			this.sprBack.zOrder = 1000000;
			this.createSpikeOffsetX = 245;
			this.createSpikeOffsetY = -121;
			this.fallAngle1 = -90;
			this.fallAngle2 = 270;
			this.spikeList = new TextureSprite[15];
			this.spikesPositions = new Vector2[15];
			// The first call makes handle1 above the first spike. The call after the spikes makes
			// handle2 at 281, which is 28 px below the last spike at 253.
			this.CreateHandle(self.X + 245, self.Y + this.createSpikeOffsetY - 28);
			this.spikeList[0] = this.AddSpike(0);
			this.spikeList[1] = this.AddSpike(19);
			this.spikeList[2] = this.AddSpike(37);
			this.spikeList[3] = this.AddSpike(55);
			this.spikeList[4] = this.AddSpike(73);
			this.spikeList[5] = this.AddSpike(92);
			this.spikeList[6] = this.AddSpike(108);
			this.spikeList[7] = this.AddSpike(128);
			this.spikeList[8] = this.AddSpike(146);
			this.spikeList[9] = this.AddSpike(164);
			this.spikeList[10] = this.AddSpike(181);
			this.spikeList[11] = this.AddSpike(199);
			this.spikeList[12] = this.AddSpike(216);
			this.spikeList[13] = this.AddSpike(235);
			this.spikeList[14] = this.AddSpike(253);
			this.CreateHandle(self.X + 245, self.Y + this.createSpikeOffsetY + 281);
			for (int i = 0; i < this.spikeList.Length; i++)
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
					this.spikeList[i].DefineAnimation(4, 0, 0, 0.06f, -1, "", null);
					this.spikeList[i].DefineAnimation(4, 0, 0, 0.1f, 0, "", null);
					// The 180° turn makes these spikes face the other way from the left wall's;
					// the polar offset below is recorded the same way.
					this.spikeList[i].angle += 180.ToRadians();
					this.spikeList[i].setOriginMiddle();
					this.spikeList[i].AddAnimator(new SpikeDeath(level, this.spikeList[i]));
					float distance = Geometry.PointDistance(self.X, self.Y, this.spikeList[i].X, this.spikeList[i].Y);
					float direction = Geometry.PointDirection(self.X, self.Y, this.spikeList[i].X, this.spikeList[i].Y);
					this.spikesPositions[i] = new Vector2(distance, direction);
				}
			}
			// Here spike animators are added to the room list from the first spike to the last.
			for (int i = 0; i < this.spikeList.Length; i++)
			{
				base.molstromRoom.spikeAnims.Add(this.spikeList[i].Animator);
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Must follow base.Update, which resets targetPos; the target lies 410 px opposite the
			// wall's angle.
			Geometry.MoveInDirection(ref this.targetPos, 410f, this.self.angle + 180.ToRadians());
			base.UpdateWallMovement();
			// A distance of zero keeps the back wall on pos itself.
			base.UpdateBackPos(0, 0f);
			base.UpdateSpikes(180.Rad());
			base.UpdateHandles(180.Rad());
		}

		protected override void CreateDustEffect()
		{
			// Same pattern as the left wall, but the negative distances push the puffs the
			// opposite way, and the side offsets are 156 and 172 px.
			if (this.level.ticks % 3u != 0u)
			{
				return;
			}
			Vector2 firstDustPos = this.pos;
			Vector2 secondDustPos = this.pos;
			Geometry.MoveInDirection(ref firstDustPos, -(float)(270 + 256.Randomize()), this.self.angle - 180.ToRadians());
			Geometry.MoveInDirection(ref firstDustPos, 156f, this.self.angle - 90.ToRadians());
			Geometry.MoveInDirection(ref secondDustPos, -(float)(270 + 256.Randomize()), this.self.angle - 180.ToRadians());
			Geometry.MoveInDirection(ref secondDustPos, 172f, this.self.angle + 90.ToRadians());
			TextureSprite firstDust = base.CreateDust(firstDustPos);
			firstDust.angle += 90.ToRadians();
			TextureSprite secondDust = base.CreateDust(secondDustPos);
			secondDust.angle -= 90.ToRadians();
			secondDust.flipped = SpriteEffects.FlipHorizontally;
		}
	}
}
