/// <summary>
/// Sets the owning script's next instruction index to a fixed target as soon as it is started.
/// </summary>
public class GoToInstruction: ScriptInstruction
{
    private int targetInstruction;
    
    public GoToInstruction(int instruction)
    {
        targetInstruction = instruction;
    }

    public override void OnCreate(Owlboy.Sprite parent)
    {
        base.OnCreate(parent);
        Context.GoToInstruction(targetInstruction);
    }
}
