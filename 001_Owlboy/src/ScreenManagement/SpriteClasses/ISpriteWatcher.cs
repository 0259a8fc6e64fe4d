namespace Owlboy.ScreenManagement.SpriteClasses
{
    /// <summary>
    /// Told by a sprite when it moves and when it is deleted (see Sprite.AddWatcher).
    /// </summary>
    public interface ISpriteWatcher
    {
        void RegisterMovement(Sprite spr);

        void DeleteSprite(Sprite spr);
    }
}
