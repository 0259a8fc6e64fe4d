/*
 * Drives the level camera to a point between two camera targets while both are assigned. Each
 * target has a smoothed point that, after the target changes, eases toward it at 20% per update
 * and snaps to it once close. The camera aims 10% of the way from A to B horizontally and 30%
 * vertically. It eases toward that aim at 40% per update until everything has settled, then
 * follows exactly.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    class SharedFocusCameraManager : SpriteAnimator
    {
        private ICameraTarget targetA;
        private ICameraTarget targetB;

        private Vector2 pointA;
        private Vector2 pointB;

        private Vector2 camPos;

        private bool lockedA;
        private bool lockedB;
        private bool lockedCam;
        private bool activeLast;

        public SharedFocusCameraManager(Level level, TextureSprite self) : base(level, self)  
        {

        }

        public void SetTargetA(ICameraTarget target)
        {
            // A first assignment puts the point straight onto the target, so it does not ease in
            // from zero. Replacing a target unlocks its point and the camera, so both glide to the
            // new target.
            bool freshTarget = IsNotAssigned(targetA);
            if(freshTarget || targetA != target) 
            {
                targetA = target;
                lockedA = false;
                lockedCam = false;

                if(freshTarget) 
                {
                    pointA = new Vector2(target.CameraX, target.CameraY);
                    lockedA = true;
                }
            }
        }

        public void SetTargetB(ICameraTarget target)
        {
            bool freshTarget = IsNotAssigned(targetB);
            if(freshTarget || targetB != target) 
            {
                targetB = target;
                lockedB = false;
                lockedCam = false;

                if(freshTarget) 
                {
                    pointB = new Vector2(target.CameraX, target.CameraY);
                    lockedB = true;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            bool aTargetValid = !IsNotAssigned(targetA);
            bool bTargetValid = !IsNotAssigned(targetB);
            
            // When a target is missing, the animator goes inactive and the camera is left where it
            // is.
            active = aTargetValid && bTargetValid;

            if(aTargetValid && bTargetValid) 
            {
                if(!lockedA) 
                {
                    // Each update closes 20% of the gap. A horizontal gap of 100 goes 80, 64 and
                    // so on, and locks on the thirteenth update, when the gap measured before the
                    // move is under 8.
                    float diffX = targetA.CameraX - pointA.X;
                    float diffY = targetA.CameraY - pointA.Y;
                    pointA.X += diffX * 0.2f;
                    pointA.Y += diffY * 0.2f;

                    if(Utility.Abs(diffX) + Utility.Abs(diffY) < 8) 
                    {
                        lockedA = true;
                    }
                } 
                else 
                {
                    pointA = new Vector2(targetA.CameraX, targetA.CameraY);
                }

                if(!lockedB) 
                {
                    float diffX = targetB.CameraX - pointB.X;
                    float diffY = targetB.CameraY - pointB.Y;
                    pointB.X += diffX * 0.2f;
                    pointB.Y += diffY * 0.2f;

                    if(Utility.Abs(diffX) + Utility.Abs(diffY) < 8) 
                    {
                        lockedB = true;
                    }
                } 
                else
                {       
                    pointB = new Vector2(targetB.CameraX, targetB.CameraY);
                }

                Vector2 diff = pointB - pointA;
                // For example, A at (100, 200) and B at (300, 100) give an aim of (120, 170).
                float x = pointA.X + diff.X * 0.1f;
                float y = pointA.Y + diff.Y * 0.3f;

                if(!lockedCam) 
                {
                    float camDiffX = x - level.cam.x;
                    float camDiffY = y - level.cam.y;

                    // The camera eases 40% toward the aim, with the camera offset subtracted on
                    // each update.
                    level.cam.x = level.cam.x + camDiffX * 0.4f - level.cam.offsetX;
                    level.cam.y = level.cam.y + camDiffY * 0.4f - level.cam.offsetY;

                    // The camera locks only after both points have locked, so it keeps easing
                    // while either target is still gliding.
                    if(lockedA && lockedB && Utility.Abs(camDiffX) + Utility.Abs(camDiffY) < 8) 
                    {
                        lockedCam = true;
                    }
                } 
                else 
                {
                    level.cam.x = x - level.cam.offsetX;
                    level.cam.y = y - level.cam.offsetY;
                }
            } 

            activeLast = active;
        }

        /// <summary>
        /// A target at exactly (0, 0) counts as unassigned, the same as null.
        /// </summary>
        private bool IsNotAssigned(ICameraTarget target)                          
        {
            return target == null || (target.CameraX == 0 && target.CameraY == 0);
        }
    }
}
