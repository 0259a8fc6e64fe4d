/*
 * Drives a throwable screw pickup that repairs a cannon. While carried it mirrors the hero's
 * facing; while thrown it spins and checks for contact with a CannonLauncher; otherwise it falls,
 * and it goes back to its starting spot if it is left out of view. A white solid-color shader is
 * set up for flashing and is driven by the public flashDelay countdown.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.Shaders;

    public class CannonRepairPickup : PickUpItem
    {
        private Vector2 origPos;
        /// <summary>
        /// Frames left of the white flash. Update counts it down and switches the shader effect off
        /// on the step that reaches 0, so a value of 3 gives two lit updates followed by an unlit
        /// one.
        /// </summary>
        public int flashDelay;

        public CannonRepairPickup(
            Level level, TextureSprite self) 
            : base(level, self, null, 0, 16, 18, false)
        {
            self.AddTextures(level, "Misc\\Screw\\",
                "carry_strip10", "lift_strip3", "spin_strip6", "fall_strip5");

            self.CreateAnimations(level, 5);
            self.DefineAnimation(1, -1, 0, 0.12f, -1);
            self.DefineAnimation(10, -1, 0, 0.12f, -1, "carry");
            self.DefineAnimation(3, 0, 0, 0.12f, 1, "lift");
            self.DefineAnimation(6, -1, 0, 0.08f, -1, "spin");
            self.DefineAnimation(5, 0, 0, 0.1f, -1, "fall");

            self.SetCollisionDefinition(-24, -32, 48, 32);
            this.grav.RecalculateDetectors(self);
            this.ResizeCollisions = true;

            this.IsThrowable = true;
            this.SpeedMax = 8f;
            self.AddToPickupList(level);
            this.collisionEffect = CollisionEffectType.Metal;

            // Kept as the point the screw returns to when it is lost off-screen.
            this.origPos = self.Pos;
            self.UpdateOffscreen = true;

            self.TexRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
        }

        protected override void CollisionEffect(int direction)
        {
            AudioManager.PlaySound("cannonRepairPickupCollision", "jumpHard");
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                // Check overlays
                if (this.flashDelay > 0)
                {
                    this.flashDelay--;
                    this.self.TexRenderer.SetUseEffect(this.flashDelay > 0);
                }

                if (this.IsPickedUp)
                {
                    this.self.IsFlipped = this.level.hero.IsFlipped;
                    this.self.Animator.setAnimation("carry");
                }
                else if (this.PlayerThrown || this.EnemyThrown)
                {
                    this.self.Animator.setAnimation("spin");
                    this.CheckForCannon();
                }
                else
                {
                    this.self.Animator.setAnimation("fall");
                    // Resets only when the screw is outside both the view and the camera's current
                    // room.
                    if (!self.IsInsideView(this.level) && !this.camera.IsInCurrentRoom(self.X, self.Y))
                    {
                        this.self.SetPosition(this.origPos);
                    }
                }
            }
            base.Update(parent);
        }

        /// <summary>
        /// Only the first CannonLauncher the level returns is checked. On overlap it adds one
        /// repair piece and destroys the screw, and base.Update in Update still runs afterwards for
        /// that frame.
        /// </summary>
        private void CheckForCannon()
        {
            var cannons = level.GetInteractiveAnimators<CannonLauncher>();

            if (cannons.Count > 0)
            {
                var cannon = cannons[0];
                if (this.self.collisionRect.Intersects(cannon.self.collisionRect))
                {
                    cannon.AddRepairPiece(1);
                    AudioManager.PlaySound("cannonRepairPickupRepair", "sndEquip");
                    this.self.destroy();
                }
            }
        }
    }
}
