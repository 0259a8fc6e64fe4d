/*
 * Tracks which sprites currently threaten the hero, on top of a BucketSpriteSearcherImpl that
 * spans the whole map. Update empties Threats and NewThreats after the base search, so the sets
 * hold only what callers registered since the last Update.
 */
using GamedevUtility;
using Owlboy.GameMovements.ParticleMovements;
using System.Collections.Generic;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class EnemyManager : BucketSpriteSearcherImpl
    {
        public HashSet<Sprite> Threats, NewThreats;
        public EnemyManager(Level level, TextureSprite self, SortedList<string, Sprite> sourceList) : base(level, self, sourceList.Values, 400, 400, (int)GameInfo.mapSize.X, (int)GameInfo.mapSize.Y)
        {
            Threats = new HashSet<Sprite>();
            NewThreats = new HashSet<Sprite>();
        }


        public override void Update(Sprite parent)
        {
            base.Update(parent);
            NewThreats.Clear();
            Threats.Clear();
        }


        /// <summary>
        /// A positive time adds the sprite, and it counts as new only when flagged and not yet a
        /// threat. Zero or less removes it from both sets.
        /// </summary>
        public void RegisterThreat(Sprite threat, int timeThreatening, bool newThreat)
        {
            if (timeThreatening > 0)
            {
                if (newThreat && !Threats.Contains(threat))
                {
                    NewThreats.Add(threat);
                }

                Threats.Add(threat);
            }
            else
            {
                if (Threats.Contains(threat))
                {
                    Threats.Remove(threat);
                }
                if (NewThreats.Contains(threat))
                {
                    NewThreats.Remove(threat);
                }
            }
        }
    }
}
