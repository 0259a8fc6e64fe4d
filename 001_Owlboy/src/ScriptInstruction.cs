/*
 * Base for one step of a movement script. The script calls OnCreate when it starts the step and
 * Update on each tick after that, until the step sets Completed. A blocking step keeps the script
 * from starting later ones while it runs.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy;

public abstract class ScriptInstruction
{
    public string SourceString;
    public ScriptContext Context;
    public bool Completed;
    public bool Blocking;

    public static ScriptInstruction FromString(ScriptContext context, string source)
    {
        ScriptInstruction instruction = null;
        // Only the "x" command exists, so "x:120" yields a non-blocking MoveToX. Text without a
        // colon fails at split[1], before the try, so that failure does not become the parse
        // message.
        string[] split = source.Split(':');
        string command = split[0];
        string data = split[1];

        try
        {
            if (command == "x")
            {
                instruction = new MoveToX(data.AsInt());
                instruction.Blocking = false;
            }
            else
            {
                throw new System.ArgumentException("The script command " + command + " does not exist.");
            }
        }
        catch (System.Exception)
        {
            // Any failure inside the try, including an unknown command, surfaces as this general
            // message.
            throw new System.Exception("A problem was encountered parsing the script.");
        }

        instruction.Context = context;
        instruction.Completed = false;
        instruction.SourceString = source;

        return instruction;
    }

    protected ScriptInstruction()
    {

    }

    protected ScriptInstruction(ScriptContext context, string sourceString)
    {
        this.SourceString = sourceString;
        this.Context = context;
    }

   
    public virtual void OnCreate(Sprite parent)
    {

    }

    public virtual void Update(Sprite parent)
    {

    }
}
