/*
 * Keeps at most one particle system of each runtime type and initializes all of them on request.
 * The constructor adds a container sprite to the given layer and sets it to update while
 * offscreen. AddParticleSystem is meant to be called before CreateParticleSystems, which calls
 * InitSystem on each system in the order it was added.
 */
using System.Collections.Generic;

using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class ParticleManager
    {
        private Sprite sprParticleContainer;
        private List<IParticleSystem> particleSystems;

        public ParticleManager(SpriteList layer)
        {
            particleSystems = new List<IParticleSystem>();
            sprParticleContainer = new Sprite();
            sprParticleContainer.UpdateOffscreen = true;
            
            layer.AddSprite(sprParticleContainer);
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass counts as a different system. When a match
        /// exists, the argument is dropped and the stored system is returned instead, so callers
        /// must keep the return value rather than their own instance.
        /// </summary>
        public IParticleSystem AddParticleSystem(IParticleSystem effectCreator)
        {
            var type = effectCreator.GetType();
            var existsInList = false;
            foreach (var pSystem in particleSystems)
            {
                var otherType = pSystem.GetType();
                if (otherType == type)
                {
                    effectCreator = pSystem;
                    existsInList = true;
                    break;
                }
            }
            if (!existsInList)
                particleSystems.Add(effectCreator);

            return effectCreator;
        }
        
        /// <summary>
        /// An indexed loop over the current list, so a system added to the manager during
        /// InitSystem is reached in the same pass.
        /// </summary>
        public void CreateParticleSystems()
        {
            for (var i = 0; i < particleSystems.Count; i++)
            {
                IParticleSystem system = particleSystems[i];
                system.InitSystem();
            }
        }
    }
}
