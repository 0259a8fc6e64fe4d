/// <summary>
/// Blocks the script for a count of updates: WaitTicks(3) counts down on three updates and
/// completes on the fourth.
/// </summary>
public class WaitTicks: ScriptInstruction
{
    private int ticks;

    public WaitTicks(int ticks)
    {
        this.ticks = ticks;

        Blocking = true;
    }

    public override void Update(Owlboy.Sprite parent)
    {
        base.Update(parent);
        if (Completed) return;

        if(ticks > 0)
        {
            ticks--;
        }
        else
        {
            Completed = true;
        }
    }
}
