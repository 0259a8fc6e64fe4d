/*
 * Builds a list of sound points once, in the constructor, from the level's stored backdrops whose
 * keys contain "soundSource". Keys are grouped by a name cut out of each key, and each group's
 * tile X positions are averaged into one SoundSource. Every SoundSource gets the horizontal
 * scrolling coefficient of the layer named by args[0]. Each active update then measures the hero's
 * X against every source.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Groups the "soundSource" backdrops of a layer into sound sources and plays a swoosh
    /// whenever the hero passes close to one of them.
    /// </summary>
    public class Guardian2Pillars : SpriteAnimator
    {
        List<SoundSource> soundSources;
        public Guardian2Pillars(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            var layerName = args[0];
            var layer = level.layerDictionary[layerName];
            var soundSourceBackdrops = new SortedList<string, List<string>>();
            foreach (var keyValuePair in level.storedBackdrops)
            {
                if (keyValuePair.Key.Contains("soundSource"))
                {
                    // The group name is the text between the second dash and the last dash. For a
                    // key "a-soundSource-pillar-3", the first cut gives "soundSource-pillar-3",
                    // the second gives "pillar-3", and Remove leaves "pillar". Tiles that differ
                    // only after the last dash therefore share one group.
                    var dashIndex = keyValuePair.Key.IndexOf("-", StringComparison.Ordinal);
                    var sourceName = keyValuePair.Key.Substring(dashIndex + 1);
                    dashIndex = sourceName.IndexOf("-", StringComparison.Ordinal);
                    sourceName = sourceName.Substring(dashIndex + 1);
                    sourceName = sourceName.Remove(sourceName.LastIndexOf('-'));
                    if (!soundSourceBackdrops.ContainsKey(sourceName))
                        soundSourceBackdrops.Add(sourceName, new List<string> {keyValuePair.Key});
                    else
                        soundSourceBackdrops[sourceName].Add(keyValuePair.Key);
                }
            }

            //Get average position for each of the union sound sources(that are offset by rows), and initialize them.
            soundSources = new List<SoundSource>();
            foreach (var soundSourceTilesList in soundSourceBackdrops.Values)
            {
                var scrollingCoeff = layer.scrollingCoeff.X;
                int total = 0;
                int count = 0;
                foreach (var tileId in soundSourceTilesList)
                {
                    var index = level.storedBackdrops[tileId];
                    var tile = level.layerDictionary[layerName].tiles[index];
                    total += tile.destRect.X;
                    count++;
                }

                // This is an integer average, so tiles at 100 and 103 give 101. Each group is
                // created holding one key, so count is never zero here.
                var avg = total / count;
                soundSources.Add(new SoundSource(avg, scrollingCoeff));
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            //if hero close to sound source, then play sound (and that is all this thing does)
            var hero = level.hero;
            foreach (var soundSource in soundSources)
            {
                // The stored X is divided by the scrolling coefficient before the comparison. A
                // source at 400 on a layer with coefficient 0.5 counts as 800, so a hero at 790 is
                // 10 away and inside the 20-pixel range.
                var distToSource = Utility.Abs(hero.X - soundSource.x / soundSource.scrollingCoeff);
                // Skipping the call while sndSwoosh1 is playing keeps the swoosh from restarting
                // on every frame the hero stays in range.
                if (distToSource < 20 && !AudioManager.isSoundPlaying("sndSwoosh1"))
                {
                    AudioManager.PlaySound("Guardian2PillarsSwoosh", "sndSwoosh1");
                }
            }
        }
    }

    public class SoundSource
    {
        public int x;
        public float scrollingCoeff;

        public SoundSource(int x, float scrollingCoeff)
        {
            this.x = x;
            this.scrollingCoeff = scrollingCoeff;
        }
    }
}
