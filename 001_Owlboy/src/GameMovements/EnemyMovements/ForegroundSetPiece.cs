/*
 * Declares three set piece types that add nothing to SetPiece, and two slope managers that drop
 * foreground pieces from the camera's left edge, one keyed to the camera bottom and one to the
 * camera top. Each manager reads the music clock from GuardianChaseTimingManager and moves a
 * vertical yOffset by 1 per Update toward a goal that depends on the time. That offset is read
 * only when GetFirstSpawnPosition picks a spawn point.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ForegroundArch : SetPiece
    {
        public ForegroundArch(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }
    }

    public class ForegroundBotLeftManager : SlopeSetPieceManager<ForegroundSetPieceBotLeft>
    {
        private readonly GuardianChaseTimingManager timing;

        private int yOffset;

        /// <summary>
        /// When set, this goal replaces the timed one, and yOffset steps toward it whatever the
        /// clock says.
        /// </summary>
        public Option<int> TargetOffset;

        public ForegroundBotLeftManager(Level level, TextureSprite self, int zOrder) : base(level, self, 128, 40,
            "foregroundLayer", zOrder)
        {
            this.timing = (GuardianChaseTimingManager) level.vars;
            // Starts 500 below the camera bottom. After 2220 it walks to -80, which takes 580
            // updates at a step of 1.
            this.yOffset = 500;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!TargetOffset.HasValue)
            {
                uint time = this.timing.TimeInMusic;

                if(time > 2220)
                {
                    this.yOffset = Utility.StepTowards(this.yOffset, 1, -80);
                }
            }
            else
            {
                this.yOffset = Utility.StepTowards(this.yOffset, 1, TargetOffset.Value);
            }
        }

        protected override void GetFirstSpawnPosition(out int x, out int y)
        {
            x = level.cam.Left(this.layer.scrollingCoeff.X);
            // Randomize(10) adds a small vertical jitter to each spawn.
            y = level.cam.Bottom(this.layer.scrollingCoeff.Y)
                + Utility.Randomize(10)
                + this.yOffset;
        }

        protected override void SpriteOffset(TextureSprite sprite, out int offsetX, out int offsetY)
        {
            offsetX = -sprite.DestinationRect.Width;
            // Shifts the sprite left by its width and up by its height from the spawn point.
            offsetY = -sprite.DestinationRect.Height;
        }
    }

    public class ForegroundSetPieceBotLeft : SetPiece
    {
        public ForegroundSetPieceBotLeft(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }
    }

    public class ForegroundSetPieceTopRight : SetPiece
    {
        public ForegroundSetPieceTopRight(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }
    }

    public class ForegroundTopRightManager : SlopeSetPieceManager<ForegroundSetPieceTopRight>
    {
        private readonly GuardianChaseTimingManager timing;

        private int yOffset;

        public ForegroundTopRightManager(Level level, TextureSprite self, int zOrder) : base (level, self, 128, 40,
            "foregroundLayer", zOrder)
        {
            this.timing = (GuardianChaseTimingManager) level.vars;
            // Starts 1000 above the camera top. After 2220 it steps toward -830, which takes 170
            // updates, and after 2820 toward -1060.
            this.yOffset = -1000;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            uint time = this.timing.TimeInMusic;

            // The later threshold is tested first, so past 2820 the -1060 goal wins over -830.
            if(time > 2820)
            {
                yOffset = Utility.StepTowards(yOffset, 1, -1060);
            }
            else if(time > 2220)
            {
                yOffset = Utility.StepTowards(yOffset, 1, -830);
            }
        }

        protected override void GetFirstSpawnPosition(out int x, out int y)
        {
            x = level.cam.Left(this.layer.scrollingCoeff.X);
            y = level.cam.Top(this.layer.scrollingCoeff.Y)
                + Utility.Randomize(10)
                + this.yOffset;
        }

        protected override void SpriteOffset(TextureSprite sprite, out int offsetX, out int offsetY)
        {
            offsetX = -sprite.DestinationRect.Width;
            offsetY = -sprite.DestinationRect.Height;
        }
    }
}
