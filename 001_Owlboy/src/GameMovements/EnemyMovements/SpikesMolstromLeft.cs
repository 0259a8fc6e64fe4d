/*
 * Builds the left spike wall: its 136×337 body, a 512×337 back wall, fifteen spikes and two
 * handles. Each frame it aims its slide 410 px along its own angle and lets SpikeWallBase keep the
 * back wall, spikes and handles attached. The fall angles -270 and 90 are the two forms one
 * direction can take after rounding and % 360.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class SpikesMolstromLeft : SpikeWallBase
	{
		public SpikesMolstromLeft(Level level, TextureSprite self, RoomMolstrom room, MolstromBattle _molstromBattle) : base(level, self, room, _molstromBattle)
		{
			self.SetNewTexture("Levels\\MolstromsCabin\\WallSpikesLeft\\", 136, 337, new string[]
			{
				"spr_SpikesLeft_136x337",
				"appear_strip4",
				"retract_strip4"
			});
			this.sprBack = TextureSprite.CreateSprite(level, "Levels\\MolstromsCabin\\WallSpikesLeft\\wall_512x337", 512, 337, self.X, self.Y, self.Layer, true);
			this.sprBack.origin = self.origin;
			this.sprBack.zOrder = 1000000;
			this.spikeList = new TextureSprite[15];
			this.spikesPositions = new Vector2[15];
			this.fallAngle1 = -270;
			this.fallAngle2 = 90;
			// These must be set before AddSpike, which reads them.
			this.createSpikeOffsetX = -245;
			this.createSpikeOffsetY = -121;
			// Called before the spikes so this upper anchor becomes handle1. The call after the
			// spikes fills handle2 at 284, which is 31 px below the last spike at 253.
			this.CreateHandle(self.X - 246, self.Y + this.createSpikeOffsetY - 27);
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
			this.CreateHandle(self.X - 246, self.Y + this.createSpikeOffsetY + 284);
			for (int i = 0; i < this.spikeList.Length; i++)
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
				this.spikeList[i].setOriginMiddle();
				this.spikeList[i].AddAnimator(new SpikeDeath(level, this.spikeList[i]));
				// Polar offset from the wall, captured while the wall is at its placed angle;
				// UpdateSpikes rotates it afterwards.
				float distance = Geometry.PointDistance(self.X, self.Y, this.spikeList[i].X, this.spikeList[i].Y);
				float direction = Geometry.PointDirection(self.X, self.Y, this.spikeList[i].X, this.spikeList[i].Y);
				this.spikesPositions[i] = new Vector2(distance, direction);
			}
			// Spike animators are added to the room list from the last spike to the first.
			for (int i = this.spikeList.Length - 1; i >= 0; i--)
			{
				base.molstromRoom.spikeAnims.Add(this.spikeList[i].Animator);
			}
			self.zOrder = 100000;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// base.Update has just reset targetPos to origPos, so this puts the target 410 px
			// along the wall's current angle.
			Geometry.MoveInDirection(ref this.targetPos, 410f, this.self.angle);
			base.UpdateWallMovement();
			// The back wall sits 400 px opposite the wall's angle.
			base.UpdateBackPos(400, 180f.Rad());
			base.UpdateSpikes(0f);
			base.UpdateHandles(0f);
		}

		protected override void CreateDustEffect()
		{
			// Dust is made every third tick. Two puffs are pushed back 270 px plus a random amount
			// against the wall's facing, then 165 px to one side and 180 px to the other. They are
			// rotated ±90° and the second is mirrored.
			if (this.level.ticks % 3u != 0u)
			{
				return;
			}
			Vector2 firstDustPos = this.pos;
			Vector2 secondDustPos = this.pos;
			Geometry.MoveInDirection(ref firstDustPos, 270 + 256.Randomize(), this.self.angle - 180.ToRadians());
			Geometry.MoveInDirection(ref firstDustPos, 165f, this.self.angle - 90.ToRadians());
			Geometry.MoveInDirection(ref secondDustPos, 270 + 256.Randomize(), this.self.angle - 180.ToRadians());
			Geometry.MoveInDirection(ref secondDustPos, 180f, this.self.angle + 90.ToRadians());
			TextureSprite firstDust = base.CreateDust(firstDustPos);
			firstDust.angle += 90.ToRadians();
			TextureSprite secondDust = base.CreateDust(secondDustPos);
			secondDust.angle -= 90.ToRadians();
			secondDust.flipped = SpriteEffects.FlipHorizontally;
		}
	}
}
