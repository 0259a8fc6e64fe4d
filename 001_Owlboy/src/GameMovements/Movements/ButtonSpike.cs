/*
 * A pillar button that drops a spike when the hero touches a thin strip above it. The constructor
 * makes the button an obstacle and creates two more sprites. One is the spike, added as an enemy
 * with a FallingSpike movement that receives the same args; the other is a shadow, and both get
 * fixed depths. Update starts the drop on the first contact where collision[3] of the hero's
 * gravity is set. It turns on the spike's gravity, switches the button to animation 1, and starts
 * eventName if one is set.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class ButtonSpike : SpriteAnimator
    {
        /// <summary>
        /// A 32 by 5 strip from 55 to 50 pixels above the button's Y, fixed at construction.
        /// </summary>
        private Rectangle _checkRect;
        private TextureSprite _self;
        private TextureSprite _spike;
        private TextureSpriteAnimator _anims;
        private FallingSpike _spikeMovement;
        /// <summary>
        /// Once true, the trigger never fires again.
        /// </summary>
        private bool _spikeFallen;

		public FallingSpike FallingSpikeMovement { get { return _spikeMovement; } }
		/// <summary>
		/// Empty means no event; it is assigned from outside after construction.
		/// </summary>
		public string eventName = "";

        public ButtonSpike(SpriteHandler sprHandler, TextureSprite self, string[] args = null)
            : base(sprHandler)
        {
            _self = self;
            // A 50 by 42 box above the origin that also serves as the obstacle shape; its size is
            // copied into collisionRect as well.
            _self.collisionDefinition = new Rectangle(-25, -42, 50, 42);
            _self.ObstacleCollisionList = new Rectangle[1] { _self.collisionDefinition };
            _self.collisionRect.Width = _self.collisionDefinition.Width;
            _self.collisionRect.Height = _self.collisionDefinition.Height;

            _checkRect = new Rectangle(_self.X - 16, _self.Y - 55, 32, 5);

            _anims = new TextureSpriteAnimator(sprHandler, 2);
            // Two one-frame animations: 0 before the spike falls and 1 after.
            _anims.setAnimationDetails(0, 1,  0, 0, 0.00f, -1,"",0, null);
            _anims.setAnimationDetails(1, 1,  0, 0, 0.00f, -1, "", 0, null);
            _anims.active = true;

            _self.AddAnimator(_anims);

            _spike = new TextureSprite(_spriteHandler, @"Levels\Dungeon3\ButtonPillarSpike_29x71", 29, 71);
            _spike.SpriteRenderer.loadTexture();
            _spike.setOriginBottom();
            _spike.X = _self.X;
            // The spike has a bottom origin and starts 48 pixels below the button's Y.
            _spike.Y = _self.Y + 48;
            _spike.spriteID = self.spriteID + "Spike";

            level.spriteLayer.AddSprite(_spike);
            level.AddToEnemyList(_spike);

            _spikeMovement = new FallingSpike(sprHandler, _spike, args);
            _spike.AddAnimator(_spikeMovement);

            // Fixed depths: -10000 for the spike and -20000 for the shadow.
            DepthMovement depthMovement = new DepthMovement(sprHandler, -10000);
            _spike.AddAnimator(depthMovement);

            TextureSprite _shadow = new TextureSprite(_spriteHandler, @"Levels\Dungeon3\ButtonPillarShadow_35x16", 35, 16);
            _shadow.SpriteRenderer.loadTexture();
            _shadow.setOriginBottom();
            _shadow.X = _self.X;
            _shadow.Y = _self.Y - 3;

            level.spriteLayer.AddSprite(_shadow);
            depthMovement = new DepthMovement(sprHandler, -20000);
            _shadow.AddAnimator(depthMovement);

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!_spikeFallen)
            {
                if (level.hero.collisionRect.Intersects(_checkRect))
                {
                    if (level.heroMove.gravity.collision[3])
                    {
                        _spikeFallen = true;
                        // The spike starts falling only when its gravity is turned on here.
                        _spikeMovement.gravity.active = true;

                        _anims.setAnimation(1, true, 0);

                        if(eventName != "")
                        {
                            StartEvent(eventName);
                        }
                    }
                }
            }
        }
    }
}
