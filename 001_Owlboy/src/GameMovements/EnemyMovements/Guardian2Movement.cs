/*
 * Builds the segmented body of an enemy from plain sprites and declares the state for driving it.
 * GetNeckParts creates an 18-slot array laid out as: tail at index 0, fifteen body pieces at 1 to
 * 15, the caller's own sprite as head at 16, and an invisible 1x1 anchor at 17. GetGuardianChain
 * and GetWaveMove depend on that layout by index, so they must be given the array GetNeckParts
 * returns. The chain links anchor, tail, pieces and head in that order. The wave moves every part
 * except the anchor. The remaining fields hold per-instance state such as actions, timers, pools
 * and fire lists.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public partial class Guardian2Movement : BaseEnemyMovement, IActivatable
    {
        #region Consts
        private const int XOffset = 13900;
        private const int YOffset = 0;

        private const int GroundLevel = 1182;

        private const string TumourExplodeEvent = "Dungeon2Lava\\tumourExplode";
        /// <summary>
        /// Configures a wave motion over the neck parts. Its link distance of 35 matches the
        /// chain's MaxDistance, so both spacings agree.
        /// </summary>
        public static Owlboy.GameMovements.Movements.Guardian2Wave GetWaveMove(Level level, TextureSprite[] neckParts)
        {
            // Drops the last element, which is the invisible anchor. With the 18-part layout this
            // passes 17 sprites, ordered tail, pieces 1 to 15, then head.
            var neckList = neckParts.Take(neckParts.Length - 1).ToList();
            var waveMove = new Owlboy.GameMovements.Movements.Guardian2Wave(level, neckList)
            {
                Amplitude = 50,
                DefaultLinkDistance = 35,
                WaveLength = 700,
                WaveSpeed = 10
            };

            return waveMove;
        }

        /// <summary>
        /// Texture path for the fifteen repeated body pieces created in GetNeckParts. Each frame is
        /// 61 by 104, matching the size passed there.
        /// </summary>
        private const string NeckPartTexture = "levels\\dungeon2\\sprGuardianBody_61x104";

        private readonly KeyframeAnimator snakeAnims;
        private readonly TextureSprite anchor;
        /// <summary>
        /// Expected to hold the array from GetNeckParts, so index 16 is the head and the last index
        /// is the anchor.
        /// </summary>
        private readonly TextureSprite[] neckParts;

        /// <summary>
        /// Built by GetGuardianChain and starts inactive until something sets it active.
        /// </summary>
        private readonly Owlboy.GameMovements.Movements.ChainMovement chain;
        private readonly Microsoft.Xna.Framework.Point[] origAnchorPoints;
        private readonly TextureSpriteAnimator anims;
        private readonly PickUpItem pickup;
        private readonly Guardian2CeilingDebris rockSpawner;
        private readonly TextureSpriteAnimator guardianHole;
        private readonly TextureSpriteAnimator guardianExitHole;
        private readonly Owlboy.GameMovements.Movements.ScriptedMovement script;
        private readonly Owlboy.GameMovements.Movements.Guardian2Wave waveMove;
        private readonly Guardian2LightManager lightManager;

        private readonly Guardian2Tumour tumour;

        private Vector2 currentEffectPos;
        private TextureSprite sprCamPoint;
        private float camFactor;
        private Owlboy.GameMovements.Movements.RoamMovement roam;
        #endregion

        /// <summary>
        /// Creates and registers all body sprites and returns them in fixed slots that the other
        /// static helpers index directly. Each new sprite loads its texture, gets a depth animator
        /// and is added to "spritelayer".
        /// </summary>
        public static TextureSprite[] GetNeckParts(Level level, TextureSprite self)
        {
            var body = new Guardian2Piece[15];

            // 18 slots: one tail, fifteen pieces (indices 1 to 15), the head at 16 and the anchor
            // at 17.
            var neckParts = new TextureSprite[18];

            // The anchor is a 1x1 sprite made fully transparent and invisible, so it only supplies
            // a position for the chain's first link.
            neckParts[neckParts.Length - 1] = new TextureSprite(level.sprites, "white", 1, 1);

            neckParts[neckParts.Length - 1].setOriginMiddle();
            neckParts[neckParts.Length - 1].SpriteRenderer.loadTexture();
            neckParts[neckParts.Length - 1].Alpha = 0;
            neckParts[neckParts.Length - 1].Visible = false;
            // Depth values across the body run: anchor -10000, tail -10, pieces 2 to 30, head
            // 1000.
            neckParts[neckParts.Length - 1].AddAnimator(new Owlboy.GameMovements.Movements.DepthMovement(level.sprites, -10000));
            level.layerDictionary["spritelayer"].AddSprite(neckParts[neckParts.Length - 1]);

            // Create the neck parts
            neckParts[0] =
                    new TextureSprite(level.sprites, "levels\\dungeon2\\sprGuardianTail_121x71", 121, 71);
            neckParts[0].SpriteRenderer.loadTexture();
            neckParts[0].setOriginMiddle();
            // Shifts the tail's origin 20 pixels from centre. Its 121-pixel-wide image then pivots
            // off-centre while keeping the same 40x40 collision box as the pieces.
            neckParts[0].AddOriginX(-20);
            neckParts[0].Alpha = 1f;
            neckParts[0].AddAnimator(new Owlboy.GameMovements.Movements.DepthMovement(level.sprites, -10));
            neckParts[0].SetCollisionDefinition(-20, -20, 40, 40);
            neckParts[0].spriteID = "Guardian2Tail";
            neckParts[0].AddAnimator(new Guardian2Piece(level, neckParts[0]));
            level.layerDictionary["spritelayer"].AddSprite(neckParts[0]);
            // The bound Length - 2 stops at 15, leaving slot 16 for the head and slot 17 for the
            // anchor already created.
            for (int i = 1; i < neckParts.Length - 2; i++)
            {
                neckParts[i] = new TextureSprite(level.sprites, NeckPartTexture, 61, 104);
                neckParts[i].SpriteRenderer.loadTexture();
                neckParts[i].setOriginMiddle();
                // Depth i * 2 gives 2 for the first piece and 30 for the fifteenth, so later
                // pieces get larger values.
                neckParts[i].AddAnimator(new Owlboy.GameMovements.Movements.DepthMovement(level.sprites, i * 2));
                neckParts[i].CreateAnimations(level, 5, true);
                neckParts[i].DefineAnimation(4, -1, 0, 0.12f);
                neckParts[i].DefineAnimation(6, 0, 0, 0.12f);
                neckParts[i].DefineAnimation(5, 0, 0, 0.12f, 0);
                neckParts[i].DefineAnimation(17, 0, 0, 0.12f, 0);
                neckParts[i].DefineAnimation(11, 0, 0, 0.12f, 0);
                neckParts[i].SetCollisionDefinition(-20, -20, 40, 40);
                neckParts[i].spriteID = "Guardian2Piece" + i;
                var piece = new Guardian2Piece(level, neckParts[i]);
                // i runs 1 to 15, so i - 1 fills body indices 0 to 14, exactly the 15 slots
                // allocated.
                body[i - 1] = piece;
                neckParts[i].AddAnimator(piece);
                level.layerDictionary["spritelayer"].AddSprite(neckParts[i]);
            }
            // The head is the sprite that owns this movement rather than a new one. It gets a
            // larger 60x60 collision box than the pieces.
            neckParts[neckParts.Length - 2] = self;
            neckParts[neckParts.Length - 2].Alpha = 1f;
            neckParts[neckParts.Length - 2].AddAnimator(new Owlboy.GameMovements.Movements.DepthMovement(level.sprites, 1000));
            self.setOriginMiddle();
            self.collisionDefinition = new Rectangle(-30, -20, 60, 60);
            // The head sprite already existed before this call, so it is taken out of the sprite
            // layer and added back after the new parts instead of being added a second time.
            level.layerDictionary["spritelayer"].Remove(self);
            level.layerDictionary["spritelayer"].AddSprite(self);

            // Only tail and pieces (0 to 15) join the level's enemy list. The head at 16 and the
            // anchor at 17 are left out.
            for (int i = 0; i < neckParts.Length - 2; i++)
            {
                TextureSprite enemy = neckParts[i];
                level.AddToEnemyList(enemy);
            }


            // One BlendColorShader instance is shared by all 18 parts, with UseEffect off.
            // Changing that shader affects the whole body at once.
            var blnd = new Owlboy.Shaders.BlendColorShader(level.sprites, Color.White, 0.5f);
            foreach (var part in neckParts)
            {
                part.Shader = blnd;
                part.UseEffect = false;
            }

            return neckParts;
        }

        /// <summary>
        /// Links the parts in chain order: anchor, tail, pieces 1 to 15, head. That is 18 sprites,
        /// each kept at most 35 units from its neighbour.
        /// </summary>
        public static Owlboy.GameMovements.Movements.ChainMovement GetGuardianChain(TextureSprite[] neckParts, TextureSprite self)
        {
            var neckAnchor = neckParts[neckParts.Length - 1];
            var tail = neckParts[0];
            var neckPieces = new List<TextureSprite>();
            for (int i = 1; i < neckParts.Length - 2; i++)
            {
                neckPieces.Add(neckParts[i]);
            }
            var head = self;
            var all = new List<TextureSprite>() { neckAnchor, tail };
            all.AddRange(neckPieces);
            all.Add(head);
            // Returned inactive, so the chain does nothing until its active flag is set.
            return new Owlboy.GameMovements.Movements.ChainMovement(all)
            {
                MaxDistance = 35f,
                active = false
            };
        }

        private TextureSprite headOverlay;
        private TextureSprite firebreathOverlay;
        private TextureSprite shockwave;
        private float firebreathAngle;
        private float headTurnedCounter;
        #region Action implementation

        private Action action;

        private Action lastAction;

        private RoamingAction m_roamStep;

        private Rectangle roomRect;
        private int timer;
        private bool onLeftSide;
        private Point currentAnchor;

        private bool hasRoared;
        private bool roaredInPain;
        private int animRepeatCounter;
        private Rad targetAngle;
        private Rad fireBreatheTurnRate;
        private int headFlameTimer;
        private float projectileAim;
        private float targetHeadKnockback;
        private float headKnockback;
        private int floorFireDelay;
        private int smokeDelay;
        private Owlboy.ScreenManagement.Pool<ReuseSprite> rockPool;
        private Owlboy.ScreenManagement.Pool<ReuseSprite> rubblePool;
        private int emergeDelay;
        private int roamDelay;
        private int roamWarningEffectDelay;
        private float[] projectileSeed;
        private bool blinking;
        private SpriteList aboveLayer;
        private bool finalStep;

        private bool loadingNextLevel;
        private bool exitShake;
        private int nextStageDelay;
        private int baseScreenFade;
        private int flashingDelay;
        private int turnDelay;
        private int holeFadeDelay;


        private int reflectFlash;
        private float scaleIn;

        #endregion

        private readonly SpriteCreateInfo[] Rocks;

        private ColorSwap brownRockPalette;
        private int roamActionIndex;
        private int emergeEffectTimer;

        private FireBreathState fireBreathState;

        /// <summary>
        /// These lists are public, so other code can read or change the active fires and smoke
        /// directly.
        /// </summary>
        public List<Guardian2FireLeft> fireListLeft;
        public List<Guardian2FireRight> fireListRight;
        public List<Guardian2FireFloor> fireListFloor;
        private Rectangle fireRect;
        private float fireRectY;
        public List<Guardian2Smoke> smokeList;
    }
}
