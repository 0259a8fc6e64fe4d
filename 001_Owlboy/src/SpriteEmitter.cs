/*
 * Audio emitter whose position, forward, up and velocity vectors are plain stored fields, all zero
 * until set; only Velocity limits its setter, to this class and subclasses.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy;

public class SpriteEmitter : IAudioEmitter
{
    private Vector3 position;
    public Vector3 Position
    {
        get { return position; }
        set { position = value; }
    }
        
    private Vector3 forward;
    public Vector3 Forward { get { return forward; }
        set { forward = value; }
    }

    private Vector3 up;
    public Vector3 Up { get { return up; }
        set { up = value; }
    }

    private Vector3 velocity;
    public Vector3 Velocity { get { return velocity; }
        protected set { velocity = value; }
    }
}
