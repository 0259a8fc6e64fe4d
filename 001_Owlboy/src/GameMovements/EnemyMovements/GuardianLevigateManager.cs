/*
 * Spawns chains of bloom enemies that trail the guardian. A manager builds ten invisible chain
 * leaders and activates one every 120 updates on the above layer, starting with the first update.
 * Each leader weaves along the guardian's target direction and records its path in a linked list.
 * Ten blooms each hold a node in that list and step along it, so they follow the leader at fixed
 * delays, adding guardian.BasePosition to each path value. Blooms hurt the hero on contact and can
 * be sent into a timed charge.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
    public class GuardianLevigateManager : SpriteAnimator {
        private readonly GuardianInChaseScene guardian;
        /// <summary>
        /// Built eagerly in the constructor; currentChain indexes the next chain to activate.
        /// </summary>
        private readonly List<GaurdianLevigateChain> chains;
        private readonly SpriteList aboveLayer;
        int currentChain;
        /// <summary>
        /// Starts at 0, so the first Update drops it to -1 and activates chain 0 at once. Later
        /// chains follow every 120 updates, the tenth after 1080.
        /// </summary>
        int spawnChainTimer;

        public GuardianLevigateManager(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self) {
            this.guardian = guardian;

            aboveLayer = level.layerDictionary["aboveLayer"];
            chains = new List<GaurdianLevigateChain>(CreateChains(10));
            spawnChainTimer = 0;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }
            spawnChainTimer--;
            // The layer is set before Activate because Activate copies the chain's layer to all
            // its blooms.
            if (spawnChainTimer <= 0 && currentChain < chains.Count) {
                var chain = chains[currentChain++];
                chain.self.Layer = aboveLayer;
                chain.Activate();
                spawnChainTimer = 120;
            }
        }

        private IEnumerable<GaurdianLevigateChain> CreateChains(int count) {
            for (var i = 0; i < count; i++) {
                var sprite = new TextureSprite(_spriteHandler);
                sprite.Visible = false;
                sprite.UpdateOffscreen = true;
                var chain = new GaurdianLevigateChain(level, sprite, guardian);
                sprite.AddAnimator(chain);
                yield return chain;
            }
        }
    }

    public class GaurdianLevigateChain : SpriteAnimator {
        private readonly GuardianInChaseScene guardian;
        /// <summary>
        /// Path history with the newest entry at the front, kept at 80 entries: 8 per bloom times
        /// 10 blooms.
        /// </summary>
        private readonly LinkedList<Vector2> positions;
        private readonly List<GuardianLevigate> levigates;
        float amplitude;
        float sinStep;
        private Vector2 velocity, pos;

        public GaurdianLevigateChain(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self) {
            this.guardian = guardian;

            // This initial pos fills the path at construction. Activate moves the head, but
            // trailing blooms keep reading these early entries until new positions reach their
            // nodes.
            pos = new Vector2(700, 0);
            amplitude = 40;
            positions = new LinkedList<Vector2>();
            levigates = new List<GuardianLevigate>(GetLevigates());
        }

        public void Activate() {
            active = true;
            foreach (var levigate in levigates) {
                levigate.self.Layer = self.Layer;
            }
            // Starts the head 700 units behind the guardian along its target direction, shifted
            // sideways along the perpendicular by -200 plus a random amount.
            var pos = Geometry.ToVector(-700, guardian.TargetAngle);
            var posOffset = Geometry.ToVector(-200 + 400.Randomize(), guardian.TargetAngle + Rad.Pi / 2);
            var ultimatePos = pos + posOffset;
            this.pos = ultimatePos;
        }

        /// <summary>
        /// First in creation order, so it holds the deepest node and trails the head by 72 updates.
        /// </summary>
        public GuardianLevigate FirstLevigate => levigates.First();

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }

            var dir = guardian.TargetAngle;
            var speed = guardian.TargetSpeed + 2;

            // Accelerates along the guardian's target direction by TargetSpeed + 2 each update,
            // then Clamp(5) limits the result.
            velocity += Geometry.ToVector(speed, dir);
            velocity = velocity.Clamp(5);
            pos += velocity;

            // sinStep grows by 0.1 per update, so the sideways weave of amplitude 40 repeats about
            // every 63 updates (2π/0.1).
            sinStep += 0.1f;
            var x = Geometry.Sin(sinStep) * amplitude;
            var yOffset = Geometry.ToVector(x, dir + Rad.Pi / 2);
            self.SetPosition(pos + yOffset);
            // The new head goes in front before the blooms advance, so each bloom steps one node
            // forward and keeps the same distance from the head.
            positions.AddFirst(pos + yOffset);

            foreach (var levigate in levigates) {
                levigate.Advance();
            }
            
            // Dropping the oldest entry keeps the list at 80. The deepest bloom sits 72 nodes from
            // the front, so no bloom ever holds the removed node.
            positions.RemoveLast();
        }

        private IEnumerable<GuardianLevigate> GetLevigates() {
            // Each pass pushes 8 copies of the start position, then gives the new bloom the
            // current front node. The last bloom ends at the front, and each earlier one sits 8
            // nodes further back.
            for (var i = 0; i < 10; i++) {
                for (var j = 0; j < 8; j++) {
                    positions.AddFirst(pos);
                }
                var sprite = TextureSprite.CreateSprite(level,
                    "Enemies\\LevigateBloom\\spr_LevigateBloom_62x44_strip8", 62, 44, self.X, self.Y, self.Layer);
                sprite.AddTextures(level, "Enemies\\LevigateBloom\\", "hurt");
                sprite.setOriginMiddle();
                var levigate = new GuardianLevigate(level, sprite, guardian, positions.First);
                sprite.AddAnimator(levigate);
                sprite.spriteID = self.spriteID + "Bloom" + GameInfo.UniqueSpriteId;
                level.AddToEnemyList(sprite);
                yield return levigate;
            }
        }
    }

    /// <summary>
    /// One bloom: while roaming it sits on its path node plus guardian.BasePosition and damages the
    /// hero on contact, and Charge sends it on a timed dash toward the hero.
    /// </summary>
    public class GuardianLevigate : BaseEnemyMovement {
        enum State {
            Roaming, Charging, Dying
        }

        private readonly GuardianInChaseScene guardian;
        private readonly SpriteList aboveLayer;
        /// <summary>
        /// Advance moves this one step toward the newer end each time the chain records a new head
        /// position.
        /// </summary>
        private LinkedListNode<Vector2> node;
        private Option<Vector2> deathPosition;
        private Vector2 pos, velocity;
        private State m_state;
        private int chargeTimer;

        public GuardianLevigate(Level level, TextureSprite self, GuardianInChaseScene guardian, LinkedListNode<Vector2> node) : base(level, self) {
            this.guardian = guardian;
            this.node = node;
            aboveLayer = level.layerDictionary["aboveLayer"];
            self.UpdateOffscreen = true;
            self.SetCollisionDefinition(-10, -30, 20, 30);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.UseEffect = false;
            CurrentState = State.Roaming;
        }

        private State CurrentState {
            get => m_state;
            // Entering Charging is the only state change with side effects. It copies the current
            // path value, restarts the 60-update timer and fixes a speed-5 heading toward the
            // hero's current center, measured from the bloom's world position.
            set {
                m_state = value;
                if (value == State.Charging) {
                    chargeTimer = 60;
                    pos = node.Value;
                    var offset = guardian.BasePosition;
                    var playerPos = pos + offset;
                    var heroPos = level.hero.Center.AsVector2();
                    var dir = Rad.Direction(playerPos, heroPos);
                    velocity = Geometry.ToVector(5, dir);
                }
            }
        }

        public void Charge() {
            // Only a roaming bloom can start a charge, so repeated calls neither restart the timer
            // nor change the heading.
            if (CurrentState == State.Roaming) {
                CurrentState = State.Charging;
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }

            if (CurrentState == State.Roaming) {
                var offset = guardian.BasePosition;
                var posWithOffset = node.Value + offset;
                self.SetPosition(posWithOffset);
                CheckCollisions();
            }
            else if (CurrentState == State.Dying) {
                var offset = guardian.BasePosition;
                // Dying pins the bloom at deathPosition relative to the guardian's base, so it
                // travels with the guardian.
                var posWithOffset = deathPosition.Value + offset;
                self.SetPosition(posWithOffset);
            }
            else if (CurrentState == State.Charging) {
                // Timer trace from 60: the updates reading 60 down to 41 flash white (20 updates),
                // the bloom then holds still, and the update that brings the timer to 0 is the
                // first to move it.
                self.UseEffect = chargeTimer > 40;
                chargeTimer--;
                if (chargeTimer <= 0) {
                    // Motion stays in guardian-relative coordinates, so the fixed heading is added
                    // on top of the guardian's own movement.
                    pos += velocity;
                    var offset = guardian.BasePosition;
                    var posWithOffset = pos + offset;
                    self.SetPosition(posWithOffset);
                    CheckCollisions();
                }
            }
        }

        private void CheckCollisions() {
            // Runs on every roaming update and every moving charge update, so the flash and
            // HurtPlayer fire on each overlapping update.
            if (guardian.IntersectsHero(self)) {
                level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.6f, 0.05f);
                level.heroMove.HurtPlayer(20, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
            }
        }

        private void Explode() {
            var explosion = level.effects.CreateExplosionCentered(deathPosition.Value, aboveLayer, Color.White);
            // No drift is attached when CreateExplosionCentered returns null; otherwise both the
            // explosion and its dust get one.
            if (explosion != null) {
                var exploder = explosion.MustGetAnimator<ExplosionCentered>();
                var dust = exploder.ExplosionDust;
                AttachExplosionMovement(explosion);
                AttachExplosionMovement(dust);
            }
        }

        private void AttachExplosionMovement(TextureSprite spr) {
            // A sprite that already carries a GuardianSequenceExplosion is only re-enabled, so it
            // never gets two.
            if (spr.TryGetAnimator<GuardianSequenceExplosion>().HasValue) {
                spr.TryGetAnimator<GuardianSequenceExplosion>().Value.active = true;
            }
            else {
                spr.AddAnimator(new GuardianSequenceExplosion(level, spr, guardian));
            }
        }

        public void Advance() {
            // Steps toward the newer end of the path; the chain calls it once per update, right
            // after adding a new head position.
            node = node.Previous;
        }

        /// <summary>
        /// Moves an explosion sprite from the guardian's position at two thirds of its target speed
        /// along its target angle, overriding where the sprite was created. For example,
        /// TargetSpeed 6 gives 4 units per update.
        /// </summary>
        class GuardianSequenceExplosion : SpriteAnimator, IResettable {
            private readonly GuardianInChaseScene guardian;
            private Vector2 velocity;
            private Vector2 pos;

            public GuardianSequenceExplosion(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self) {
                this.guardian = guardian;
                Reset();
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                if (!active) {
                    return;
                }
                pos += velocity;
                self.SetPosition(pos);
            }

            public override void OnDestroy(Sprite parent) {
                base.OnDestroy(parent);
                // Deactivating on destroy stops the drift until AttachExplosionMovement enables it
                // again.
                active = false;
            }

            public void Reset() {
                active = true;
                pos = guardian.self.Pos;
                velocity = Geometry.ToVector(guardian.TargetSpeed * 2 / 3, guardian.TargetAngle);
            }
        }
    }
}
