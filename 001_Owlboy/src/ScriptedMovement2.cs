/*
 * Runs a list of script instructions on a sprite. Each update first drops finished tasks. Unless
 * an unfinished blocking task remains, it then starts further instructions in order until a
 * blocking one is started. Finally it updates every running task.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

public class ScriptedMovement2 : SpriteAnimator
{

    private List<ScriptInstruction> instructions;
    private List<ScriptInstruction> currentTasks;

    private int nextTask;

    public ScriptedMovement2(Owlboy.Level level, Owlboy.TextureSprite self, string[] args): base(level)
    {
        instructions = new List<ScriptInstruction>();
        currentTasks = new List<ScriptInstruction>();
    }

    public override void Update(Owlboy.Sprite parent)
    {
        base.Update(parent);

        bool blocking = false;
        for (int i = 0; i < currentTasks.Count; i++)
        {
            var task = currentTasks[i];
            if (task.Completed)
            {
                // Clearing the flag lets the same instruction object run again when the script
                // loops or jumps back to it.
                currentTasks[i].Completed = false;
                currentTasks.RemoveAt(i);
                // Steps back so the element shifted into slot i is not skipped.
                i--;
            }
            else if (task.Blocking)
            {
                blocking = true;
            }
        }

        if (!blocking)
        {
            AddMoreTasks();
        }

        foreach (var task in currentTasks)
        {
            task.Update(this.self);
        }
    }


    public void GoToInstruction(int index)
    {
        nextTask = index;
    }

    private void AddMoreTasks()
    {
        var task = instructions[nextTask];
        // An instruction that is still running is not added twice; the script waits for it to
        // finish.
        if (currentTasks.Contains(task))
        {
            return;
        }
        currentTasks.Add(task);
        nextTask = (nextTask + 1).ExceedsTo(0, instructions.Count - 1);
        // After the index moves on, so that a jump made here is kept.
        task.OnCreate(self);

        // Keeps pulling instructions until a blocking one is added, or until the next one is
        // already running.
        if (!task.Blocking)
        {
            AddMoreTasks();
        }
    }

}
