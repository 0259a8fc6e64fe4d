/*
 * Sets up a darkness controller whose sprite draws through a LightRender and holds the
 * ReflectionSource list that renderer draws. Both constructors perform the same setup, and each
 * makes this controller the level's darknessControl.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;
namespace Owlboy.LightMovements
{
    public class ReflectionController : DarknessControlMovement
    {
        public List<ReflectionSource> Reflections {get; private set;}
        
        public ReflectionController(Level level, TextureSprite self)
            : base(level, self)
        {
            movementType = "ReflectionController";
            Reflections = new List<ReflectionSource>();
            self.SpriteRenderer = new LightRender(level, this);
            self.Alpha = 0.0f;
            self.Visible = true;
            self.UpdateOffscreen = true;
            self.zOrder = int.MinValue;
            darknessAllOver = false;

            level.darknessControl = this;
        }

        public ReflectionController(Level level, TextureSprite self, string[] movementArgs)
            : base(level, self, movementArgs)
        {
            movementType = "ReflectionController";
            Reflections = new List<ReflectionSource>();
            self.SpriteRenderer = new LightRender(level, this);
            self.Alpha = 0.0f;
            self.Visible = true;
            self.UpdateOffscreen = true;
            self.zOrder = int.MinValue;
            darknessAllOver = false;
        
            level.darknessControl = this;
        }

        /// <summary>
        /// Each ReflectionSource calls this when its content loads, and LightRender calls
        /// RemoveReflection for sources that report ShouldDelete.
        /// </summary>
        public void AddReflection(ReflectionSource source)
        {
            Reflections.Add(source);
        }

        public void RemoveReflection(ReflectionSource source)
        {
            Reflections.Remove(source);
        }
    }
}
