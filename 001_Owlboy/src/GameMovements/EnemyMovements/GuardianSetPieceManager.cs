/*
 * Drives a level's changing scenery by owning many set-piece managers and switching them on or
 * off, or destroying them, in phases. The constructor builds each manager with its layer, offsets
 * and tint, most of them inactive, and gathers the ones it drives into setPieceManagers.
 * LoadAdditionalContent loads that list and then looks up the lava pit, the ice pieces and the ice
 * back wall, so it must run before any phase method that touches them. Update forwards each tick
 * to every listed manager while this animator is active. The public phase methods (StartCover,
 * NewWalls, StartPillars, StartIce and others) are called from outside and often schedule their
 * changes with Delay.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GuardianSetPieceManager : SpriteAnimator
    {
        /// <summary>
        /// Every manager in this list is loaded in LoadAdditionalContent and updated in Update, in
        /// list order. fallSetPieceManager and iceSetPieceManager are not in it: this class never
        /// updates fallSetPieceManager or loads it, and it loads iceSetPieceManager separately.
        /// </summary>
        private readonly List<SpriteAnimator> setPieceManagers;
        private readonly FallSetPieceManager<SideWallSetPiece> leftWallManager;
        private readonly FallSetPieceManager<SideWallSetPiece> rightWallManager;
        private readonly FallSetPieceManager<FallSetPiece> fallSetPieceManager;
        private readonly FallSetPieceManager<HolyWallSetPiece> holyWallManager;
        private readonly FallSetPieceManager<ArchSetPiece> arch;
        private readonly FrontCoverSetPieceManager foregroundCoverSetPieceManager;
        private readonly BackCoverSetPieceManager backgroundCoverSetPieceManager;
        private readonly RoofSetPieceManager roofManager;
        private readonly FloorSetPieceManager floorManager;
        private readonly ForegroundBotLeftManager botleft;
        private readonly ForegroundTopRightManager topright;
        private readonly SlopeSetPieceManager<Para2ArchSetPiece> para2Arch;
        private readonly SlopeSetPieceManager<Para4ArchSetPiece> para4Arch;
        private readonly SlopeSetPieceManager<IceBackgroundSetPiece> iceBackground;
        private readonly SlopeSetPieceManager<BotLeftSnowSetPiece> botLeftSnow;
        private readonly SlopeSetPieceManager<PillarSetPiece> backPillars;
        private readonly SlopeSetPieceManager<PillarSetPiece> middlePillars;
        private readonly SlopeSetPieceManager<PillarSetPiece> frontPillars;
        private readonly SlopeSetPieceManager<ForegroundArch> frontArch;
        /// <summary>
        /// These four fields are resolved in LoadAdditionalContent rather than in the constructor,
        /// so they are null until it has run.
        /// </summary>
        private BigSetPiece lavaPitSetPiece;
        private IceSetPieceManager iceSetPieceManager;
        private IceSetPiece iceSetPiece;
        private IceBackWall iceBackWall;

        public GuardianSetPieceManager(Level level, TextureSprite self) : base(level, self)
        {
            var refLayer = level.layerDictionary["aboveLayer"];
            // The right and left walls share a layer, vertical randomness and their first and last
            // numeric arguments; they differ only in Flip and in their second and third numeric
            // arguments.
            rightWallManager = new FallSetPieceManager<SideWallSetPiece>(level, self, 135, 73651, 73589, 15)
            {
                Flip = false,
                RandomnessY = 20,
                Layer = refLayer
            };
            leftWallManager = new FallSetPieceManager<SideWallSetPiece>(level, self, 135, 73047, 73037, 15)
            {
                Flip = true,
                RandomnessY = 20,
                Layer = refLayer
            };
            // The three pillar managers start inactive, StartPillars switches them on together,
            // and StartIce destroys all three. They differ in layer name, SpacingY and their
            // second and fourth numeric arguments.
            backPillars = new SlopeSetPieceManager<PillarSetPiece>(level, self, 1600, 24, "para8", -900000)
            {
                active = false,
                PerSpawn = 3,
                SpacingY = -764,
                YOffset = 900
            };
            middlePillars = new SlopeSetPieceManager<PillarSetPiece>(level, self, 1600, 12, "para6", -700000)
            {
                active = false,
                PerSpawn = 3,
                SpacingY = -840,
                YOffset = 900
            };
            frontPillars = new SlopeSetPieceManager<PillarSetPiece>(level, self, 1600, 6, "para4", -500000)
            {
                active = false,
                PerSpawn = 3,
                SpacingY = -893,
                YOffset = 900
            };
            // Stays off until EndCover turns it on; StartIce later changes its tint.
            frontArch = new SlopeSetPieceManager<ForegroundArch>(level, self, 1600, 1, "para20", -300000)
            {
                active = false,
                PerSpawn = 1,
                YOffset = -570,
                Tint = Color.FromNonPremultiplied(200, 200, 200, 255)
            };
            // NewWalls turns both parallax arch managers on and StartIce destroys them.
            para2Arch = new SlopeSetPieceManager<Para2ArchSetPiece>(level, self, 4000, 20, "para45", -900000)
            {
                active = false,
                YOffset = -1000
            };
            para4Arch = new SlopeSetPieceManager<Para4ArchSetPiece>(level, self, 4000, 20, "para7", -700000)
            {
                active = false,
                YOffset = -850,
                Tint = new Color(150, 150, 255)
            };
            // Ice scenery starts off. StartIce activates iceBackground at once and botLeftSnow
            // after a delay, and RemoveIce deactivates both and destroys iceBackground.
            iceBackground = new SlopeSetPieceManager<IceBackgroundSetPiece>(level, self, 1400, 10, "backLayer", -900000)
            {
                active = false, 
                XOffset = -2200,
                YOffset = -3000,
                RandomX = 200
            };
            botLeftSnow = new SlopeSetPieceManager<BotLeftSnowSetPiece>(level, self, 250, 10, "foregroundLayer", -900000)
            {
                active = false, 
                YOffset = -100
            };
            // NewWalls first activates the foreground corner managers; StartIce changes botleft's
            // TargetOffset and switches both off again.
            botleft = new ForegroundBotLeftManager(level, self, -700000)
            {
                active = false
            };
            topright = new ForegroundTopRightManager(level, self, -500000)
            {
                active = false
            };
            var paraLayer = level.layerDictionary["para2Layer"];
            // The only manager that is active from the start. It is held only through
            // setPieceManagers, so no method here toggles it later.
            var backWallManager = new FallSetPieceManager<BackWallSetPiece>(level, self, 250, 43956, 43956, 1)
            {
                active = true,
                FillsScreen = true,
                Flip = false,
                Layer = paraLayer
            };
            // The obstruction manager is handed to roofManager and is also updated through the
            // list; roofManager and floorManager provide the collision tests used by
            // CollidingWithWalls.
            var obstructionManager = new ObstructionSetPieceManager(level, self);
            roofManager = new RoofSetPieceManager(level, self, obstructionManager, 128, 12, "walls", -900000)
            {
                active = false
            };
            floorManager = new FloorSetPieceManager(level, self, 128, 12, "walls", -700000)
            {
                active = false
            };
            arch = new FallSetPieceManager<ArchSetPiece>(level, self, 2200, 73750, 72650, 3)
            {
                Layer = level.layerDictionary["backLayer"]
            };
            var holyLayer = level.layerDictionary["para4"];
            holyWallManager = new FallSetPieceManager<HolyWallSetPiece>(level, self, 730, 36000, 36000, 30)
            {
                Flip = false,
                Layer = holyLayer,
                FillsScreen = true
            };
            // Built with default settings and kept out of setPieceManagers; only RemoveLeftWall
            // touches it.
            fallSetPieceManager = new FallSetPieceManager<FallSetPiece>(level, self, 800, 73050, 73450, 14);
            foregroundCoverSetPieceManager = new FrontCoverSetPieceManager(level, self)
            {
                active = false,
                OffsetY = -660,
                RandomnessY = 500,
            };
            backgroundCoverSetPieceManager = new BackCoverSetPieceManager(level, self)
            {
                active = false,
                OffsetY = -900,
                RandomnessY = 300
            };
            // List order is the order of loading and of per-tick updates.
            setPieceManagers = new List<SpriteAnimator>
            {
                backWallManager,
                leftWallManager,
                rightWallManager,
                arch,
                foregroundCoverSetPieceManager,
                backgroundCoverSetPieceManager,
                roofManager,
                floorManager,
                obstructionManager,
                botleft,
                topright,
                para2Arch,
                para4Arch,
                backPillars,
                middlePillars,
                frontPillars,
                frontArch,
                holyWallManager,
                iceBackground,
                botLeftSnow,
            };
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (var manager in setPieceManagers)
            {
                manager.LoadAdditionalContent();
            }
            // The bottom lava layer is switched off after the managers load; PlaceLavaPit only
            // acts while the pit's own layer is inactive.
            level.layerDictionary["bottomLavaLayer"].Active = false;
            
            lavaPitSetPiece = level.GetAnimator<BigSetPiece>("LavaPit");
            // First() needs at least one IceSetPiece among the interactors. The ice back wall is
            // kept off until StartIce.
            iceSetPiece = level.Interactors.Are<IceSetPiece>().First();
            iceSetPieceManager = new IceSetPieceManager(level, self);
            iceSetPieceManager.LoadAdditionalContent();
            iceBackWall = level.Interactors.Is<IceBackWall>();
            iceBackWall.active = false;
        }

        public void RemoveArch()
        {
            arch.active = false;
        }

        public void StartCover()
        {
            // The background cover starts after 1 delay unit and the foreground cover after 140,
            // so the back cover always begins first.
            Delay(140, () =>
            {
                foregroundCoverSetPieceManager.active = true;
            });
            Delay(1, () =>
            {
                backgroundCoverSetPieceManager.active = true;
            });
        }

        public void PlaceLavaPit()
        {
            var px = lavaPitSetPiece.self;
            // A one-shot guard: once the pit's layer is active, later calls return without moving
            // anything.
            if (px.Layer.Active) return;
            px.Layer.Active = true;
            var oldPos = px.Pos;
            // X is the camera's right edge minus the pit's destination width, and Y is the
            // camera's bottom edge.
            px.SetPosition(level.cam.Right() - px.DestinationRect.Width, level.cam.Bottom());
            px.UpdateOffscreen = true;
            px.Visible = true;
            // change is the pit's displacement; for example, a move from (100, 50) to (900, 700)
            // gives (800, 650), which is then added to the lava's position.
            var change = px.Pos - oldPos;
            var lava = level.storedSprites["SomeLava"];
            var rect = lava.definedRectangles[0];
            // The lava sprite is moved by the same amount as the pit so both stay aligned.
            lava.SetPosition(lava.Pos + change);
        }

        public void NewWalls()
        {
            var backSide = level.storedSprites["BackSideWall"];
            var backSideMover = backSide.MustGetAnimator<SetPiece>();
            var backSideTex = backSideMover.GetSprite();
            var layer = backSideMover.self.Layer;
            var scroll = layer.scrollingCoeff;
            // The camera edges are taken with the layer's scrolling coefficient, so the result is
            // in that layer's coordinates. The texture is placed its own width plus 120 left of
            // the view's left edge, and its height plus 51 below the view's top.
            var newXStart = level.cam.Left(scroll.X) - backSideTex.Width - 120;
            var newYStart = level.cam.Top(scroll.Y) + backSideTex.Height + 51;
            backSideTex.SetPosition(newXStart, newYStart);
            // The texture sprite moves onto the set piece's layer so that it matches the
            // coordinates computed above.
            backSideTex.Layer = layer;
            // Old scenery is removed in a staggered order: the arch after 80, the right wall after
            // 120, the left wall after 180 and the holy wall after 240. The corner, roof and floor
            // managers activate at 180, and the parallax arches activate right away through
            // Delay(0).
            Delay(120, rightWallManager.Destroy);
            Delay(180, leftWallManager.Destroy);
            Delay(240, holyWallManager.Destroy);
            Delay(80, arch.Destroy);
            Delay(180, () =>
            {
                botleft.active = topright.active = true;
            });
            Delay(180, () =>
            {
                roofManager.active = floorManager.active = true;
            });
            Delay(0, () =>
            {
                para2Arch.active = para4Arch.active = true;
            });
        }

        public void RemoveIce()
        {
            iceBackWall.active = false;
            iceBackground.active = false;
            botLeftSnow.active = false;
            // The ice background is both deactivated and destroyed, while the snow and the back
            // wall are only switched off.
            iceBackground.Destroy();
        }

        public void StartIce()
        {
            // Switches off two parallax layers and destroys the pillar and parallax arch managers,
            // then brings in the ice scenery and retints the front arch and the roof.
            level.layerDictionary["parallax"].Active = false;
            level.layerDictionary["lavaArchPara"].Active = false;
            backPillars.Destroy();
            middlePillars.Destroy();
            frontPillars.Destroy();
            para2Arch.Destroy();
            para4Arch.Destroy();
            iceBackground.active = true;
            iceBackWall.active = true;
            botleft.TargetOffset = 100;
            frontArch.Tint = Color.FromNonPremultiplied(103, 146, 160, 255);
            roofManager.Tint = Color.LightBlue;
            topright.active = false;
            // All four delayed changes fire after the same 360 units; together they swap the
            // bottom-left foreground for snow and switch the floor off.
            Delay(360, () =>
            {
                botleft.active = false;
            });
            Delay(360, () =>
            {
                botLeftSnow.active = true;
            });
            Delay(360, () =>
            {
                floorManager.active = false;
            });
            Delay(360, () =>
            {
                topright.active = false;
            });
        }

        public void MovePillarsUp()
        {
            // Only the cover managers change. Each call lowers the front cover's OffsetY and
            // RandomnessY by 100 and the back cover's by 200, so the first call takes the front
            // cover from -660/500 to -760/400 and the back cover from -900/300 to -1100/100.
            // Repeated calls keep subtracting.
            var fcvMod = 100;
            var backCovMod = 200;
            
            var fcv = foregroundCoverSetPieceManager;
            var bcv = backgroundCoverSetPieceManager;
            fcv.OffsetY -= fcvMod;
            fcv.RandomnessY -= fcvMod;
            bcv.OffsetY -= backCovMod;
            bcv.RandomnessY -= backCovMod;
        }

        public void EndCover()
        {
            // Both covers stop at once, and the front arch returns 80 delay units later.
            foregroundCoverSetPieceManager.active = false;
            backgroundCoverSetPieceManager.active = false;
            Delay(80, () =>
            {
                frontArch.active = true;
            });
        }

        public void StartPillars()
        {
            backPillars.active = true;
            middlePillars.active = true;
            frontPillars.active = true;
        }

        public void PlaceIce(Vector2? pos = null, SpriteList layer = null)
        {
            var self = iceSetPiece.self;
            // A null pos keeps the ice piece where it is and a null layer keeps its layer;
            // iceSetPieceManager then arranges the parallax ice pieces around the same point.
            self.SetPosition(pos ?? self.Pos);
            self.Layer = layer ?? self.Layer;
            iceSetPieceManager.PlaceAt(pos ?? self.Pos);
        }

        public void MoveIceToLayer(SpriteList layer)
        {
            var self = iceSetPiece.self;
            self.Layer = layer;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // base.Update runs even when this animator is inactive, so only the forwarding is
            // skipped; each listed manager receives this animator's parent.
            if (!active)
                return;
            
            foreach (var manager in setPieceManagers)
            {
                manager.Update(parent);
            }
        }

        /// <summary>
        /// Roof collision is tested first. Roof and floor together give Both, roof alone gives
        /// Above, floor alone gives Below, and no collision gives Option&lt;Side&gt;.None.
        /// </summary>
        public Option<Side> CollidingWithWalls(Rectangle rect)
        {
            if (roofManager.Collision(rect))
            {
                if (floorManager.Collision(rect))
                {
                    return Side.Both;
                }
                return Side.Above;
            }
            if (floorManager.Collision(rect))
            {
                return Side.Below;
            }
            return Option<Side>.None;
        }

        public void RemoveLeftWall()
        {
            // Stops the general falling set pieces along with the left wall.
            leftWallManager.active = false;
            fallSetPieceManager.active = false;
        }
    }
}
