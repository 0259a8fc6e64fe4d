/*
 * Helpers for scripted sequences: a totem rising with its ambience silenced, a cutscene lock on
 * the hero, walk-only movement, and end-of-world effects such as parting clouds, rising pieces,
 * screen shake, splashes and fading dark clouds. Most helpers find a scene object by a string id,
 * often a prefix plus a number, then call a method or set fields on it. startTotemCutscene and
 * endTotemCutscene share the "totem" request key, so each start needs a matching end to release
 * input and the bars.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameEvents.EventClasses
{
    public partial class ConvertedLuaEvents
    {
        private void totemRise()
        {
            spranim<BackgroundSocketTotem>("BackgroundSocketTotem").Rise();
            // All four relic ambience faders are stopped as the totem rises.
            spranim<SoundFader>("RelicAmbience").Stop();
            spranim<SoundFader>("RelicAmbience1").Stop();
            spranim<SoundFader>("RelicAmbience2").Stop();
            spranim<SoundFader>("RelicAmbience3").Stop();
        }

        private void configureWalk()
        {
            var platformMovement = level.heroMove;
            platformMovement.CanFly = false;
            platformMovement.CanJump = false;
            platformMovement.canTeleport = false;
            platformMovement.CanSpinWhileWalking = true;
            platformMovement.maxRunningSpeed = 1.0f;
            platformMovement.CanDodge = false;
        }

        private void startTotemCutscene()
        {
            // The "totem" key ties this input lock and the bars request to the cancels in
            // endTotemCutscene; a different key there would leave input disabled.
            level.heroMove.InputDisabled.AddRequest("totem");
            level.CutsceneManager.RequestCutsceneBars("totem");
            // Forces the hero out of flight as the cutscene begins.
            level.heroMove.IsFlying = false;
        }

        private void endTotemCutscene()
        {
            level.heroMove.InputDisabled.CancelRequest("totem");
            level.CutsceneManager.CancelCutsceneBarRequest("totem");
        }

        private void totemPartsAnim(string animname)
        {
            // Each part gets the same base name plus its own suffix, so "idle" plays "idlea",
            // "idleb" and "idlec" on parts 1, 2 and 3.
            spr("totempart-1").Animator.PlayAnimation(animname + "a", false, 0);
            spr("totempart-2").Animator.PlayAnimation(animname + "b", false, 0);
            spr("totempart-3").Animator.PlayAnimation(animname + "c", false, 0);
        }

        private void closeOffCeiling()
        {
            addCols(221, 9, 263, 9);
        }

        private EOWCloudPiece getCloud(int cloudNumber)
        {
            // Ids are built as "cloud-" plus the number, so 3 looks up "cloud-3".
            return spranim<EOWCloudPiece>("cloud-" + cloudNumber);
        }

        private WorldEndRisingPiece getRisePart(int partNumber)
        {
            return spranim<WorldEndRisingPiece>("rise-" + partNumber);
        }

        private void rise(int partNumber, float speed)
        {
            getRisePart(partNumber).Rise(speed);
        }

        private void color(int partNumber, int r, int g, int b)
        {
            var spr = getRisePart(partNumber).self;
        }

        private void partClouds()
        {
            var speed = 0.3f;
            // With speed 0.3, clouds 1 to 3 get 0.225 at 180 degrees, cloud 5 gets 0.06 at -90,
            // cloud 6 gets 0.225 at 0 and cloud 11 gets 0.15 at 0.
            getCloud(1).SetVelocityWithDeg(speed * 0.75f, 180);
            getCloud(2).SetVelocityWithDeg(speed * 0.75f, 180);
            getCloud(3).SetVelocityWithDeg(speed * 0.75f, 180);
            getCloud(5).SetVelocityWithDeg(speed * 0.2f, -90);
            getCloud(6).SetVelocityWithDeg(speed * 0.75f, 0);
            getCloud(11).SetVelocityWithDeg(speed * 0.5f, 0);
        }

        private void setShake(float delta, float target)
        {
            EndOfTheWorldManager manager = spranim<EndOfTheWorldManager>("Manager");
            // Stores the target and step on the manager; the shake itself is driven by the
            // manager.
            manager.targetShake = target;
            manager.shakeDelta = delta;
        }

        private void showSplash(int splashNumber)
        {
            var name = "splash-" + splashNumber;
            EOWSplash eowSplash = spranim<EOWSplash>(name);
            eowSplash.Show();
        }

        private EOWCloudPiece getDarkCloud(int cloudNumber)
        {
            return spranim<EOWCloudPiece>("darkCloud-" + cloudNumber);
        }

        private void fadeDarkClouds()
        {
            EOWCloudPiece darkCloud1 = getDarkCloud(1);
            EOWCloudPiece darkCloud2 = getDarkCloud(2);
            EOWCloudPiece darkCloud3 = getDarkCloud(3);
            
            // Hides all three dark clouds by clearing Show on each.
            darkCloud1.Show = false;
            darkCloud2.Show = false;
            darkCloud3.Show = false;
        }

        private void poof(string sprid)
        {
            spranim<GlowingNPC>(sprid).Poof();
        }

        private void setHeroAnimAfter(int delay, string anim)
        {
            var manager = spranim<LevelManagerVellieDream>("LevelManager");
            // Stores the delay and animation name on the manager registered as "LevelManager".
            manager.delay = delay;
            manager.anim = anim;
        }
    }
}
