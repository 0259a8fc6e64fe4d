/*
 * Moves the head of a chain of LevigateChained enemies and records its path so each link can
 * follow it. The constructor requires a positive NumberOfEnemies argument and a defined rectangle.
 * It creates one link per enemy and gives link j slot 16·j of PosList. Each Update steers the head
 * toward its target with a limited turn rate, sets speed by how well it is aimed and handles the
 * orbit sound. It then shifts PosList one slot so it holds the head's recent positions. Links call
 * StartChase and RemoveLevigate on the manager, which destroys itself once the last link is
 * removed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LevigateChainManager : SpriteAnimator
    {
        Rad rAngle;
        float speed;
        Vector2 pos;
        int numberOfLegivates;
        GameCue sndOrbit;
        TextureSprite target;
        Vector2 targetPos;
        List<LevigateChained> levigateList;
        bool isChasing;
        /// <summary>
        /// PosList[k] is where the head stood k updates ago; each link reads its own fixed index.
        /// </summary>
        public Vector2[] PosList { get; private set; }
        public LevigateChainManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            pos = self.Pos;
            targetPos = self.Pos;
            sndOrbit = new GameCue("orbit");
            numberOfLegivates = args.GetMaybe<int>("NumberOfEnemies").OrElse(0);
            if (numberOfLegivates <= 0) { throw new ArgumentException("Define number of enemies"); }

            if (self.definedRectangles == null) { throw new ArgumentException("Define rect for Otus to cross"); }
            // There are 16 slots per link, so link j trails the head by 16·j updates. At a
            // cruising speed of 6 that is about 96 px between neighbouring links. All slots start
            // at the spawn point, so the links begin stacked there.
            PosList = new Vector2[16 * numberOfLegivates];
            for (int i = PosList.Length - 1; i > 0; i--)
            {
                PosList[i] = self.Pos;
            }
            PosList[0] = pos;
            levigateList = new List<LevigateChained>();
            for (int j = 0; j < numberOfLegivates; j++)
            {
                CreateLevigate(j * 16);
            }
        }
        void CreateLevigate(int posIndex)
        {
            TextureSprite spr = TextureSprite.CreateSprite(level, "Enemies\\LevigateBloom\\spr_LevigateBloom_62x44", 62, 44, self.X, self.Y, self.Layer, true);
            LevigateChained movement = new LevigateChained(level, spr, this, posIndex);
            spr.AddAnimator(movement);
            levigateList.Add(movement);
            spr.spriteID = self.spriteID + "Bloom" + GameInfo.UniqueSpriteId;
            level.AddToEnemyList(spr);
        }
        public void RemoveLevigate(LevigateChained levigate)
        {
            // Removing a link that is absent or already removed does nothing. When the last link
            // goes, the cue stops and the manager destroys itself.
            if (levigateList.Contains(levigate))
            {
                levigateList.Remove(levigate);
                if (levigateList.Count <= 0)
                {
                    sndOrbit.Stop();
                    self.destroy();
                }
            }
        }
        public override void Update(Sprite parent)
        {
            if (!active) { return; }

            if (!isChasing)
            {
                if (self.definedRectangles != null)
                {
                    if (level.hero.Intersects(self.definedRectangles[0]))
                    {
                        StartChase();
                    }
                }
            }
            if (target != null)
            {
                targetPos = target.Pos;
            }

            // Before a chase, targetPos stays at the spawn point, so the head keeps turning back
            // toward it. The heading turns at most 1.5° per update.
            Rad targetDir = Rad.Direction(self.Pos, targetPos);
            rAngle = rAngle.StepTowards(Rad.FromDeg(1.5f), targetDir);
            float angleDiff = Geometry.Deg(Geometry.AngleDistance((float)targetDir, (float)rAngle));
            // Speed moves by 0.1 per update, toward 6 while the heading is within 45° of the
            // target and toward 1 otherwise, so sharp turns slow the chain down.
            if (angleDiff < 45)
            {
                speed = speed.StepTowards(0.1f, 6);
            }
            else
            {
                speed = speed.StepTowards(0.1f, 1);
            }
            if (isChasing)
            {
                if (sndOrbit != null)
                {
                    // During a chase, pitch tracks speed: 1.2 at full speed 6 and 0.2 at 1.
                    if (sndOrbit.IsPlaying()) { sndOrbit.SetPitch(speed / 5f); }
                }
            }
            else
            {
                float distToHero = pos.PointDistance(level.cam.GetCenterOfView());
                if (distToHero < 600)
                {
                    if (!sndOrbit.IsPlaying()) { sndOrbit.Play(); }
                    // Volume falls linearly with distance from the camera centre: 12 at 0 px, 0 at
                    // 300 px and -12 at 600 px. Beyond 600 px the cue stops.
                    float vol = 12 - (24 * (distToHero / 600));
                    sndOrbit.SetVolume(vol);
                }
                else { sndOrbit.Stop(); }
            }
            pos += speed.ToVector(rAngle);
            self.SetPosition(pos);

            // The shift runs from the end so each entry is copied onward before it is overwritten.
            for (int i = PosList.Length - 1; i > 0; i--)
            {
                Vector2 posToTake = PosList[i - 1];
                PosList[i] = posToTake;
            }
            PosList[0] = pos;
            base.Update(parent);
        }
        public void StartChase()
        {
            if (!isChasing)
            {
                isChasing = true;
                target = level.hero;
                // The heading snaps straight at the hero instead of turning toward it gradually.
                rAngle = pos.PointDirection(target.Pos).AsRad();
                // Offscreen updating is turned on for the head and every remaining link so the
                // chain keeps moving out of view.
                self.UpdateOffscreen = true;
                foreach (var levigate in levigateList)
                {
                    levigate.self.UpdateOffscreen = true;
                }
                if (!sndOrbit.IsPlaying())
                {
                    sndOrbit.Play();
                    sndOrbit.SetVolume(6);
                }
            }
        }
        public void DestroyChain()
        {
            foreach (var levigate in levigateList)
            {
                levigate.self.destroy();
            }
            sndOrbit.Stop();
            self.destroy();
        }
    }
}
