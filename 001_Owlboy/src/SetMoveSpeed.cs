/// <summary>
/// Sets the script's shared move speed on start and completes at once without blocking.
/// </summary>
public class SetMoveSpeed: ScriptInstruction
{
    private float moveSpeed;

    public SetMoveSpeed(float speed)
    {
        moveSpeed = speed;
    }

    public override void OnCreate(Owlboy.Sprite parent)
    {
        base.OnCreate(parent);

        Context.MoveSpeed = moveSpeed;
        Completed = true;
    }
}
