// Stand-in for the ODE .NET binding, over libode: a fixed joint (dJointCreateFixed). Fix holds the
// two bodies at their current relative pose; Anchor is only kept (ODE's fixed joint has none).
using System;
using Microsoft.DirectX;

namespace ODE.Joints
{
    public class Fixed
    {
        internal IntPtr id;

        public Fixed(World world)
        {
            Native.Init();
            id = Native.dJointCreateFixed(world.id, IntPtr.Zero);
        }

        public void Attach(Body a, Body b)
        {
            Joint.Attach(id, a, b);
        }

        public Vector3 Anchor { get; set; }

        /// <summary>dJointSetFixed.</summary>
        public void Fix()
        {
            if (id != IntPtr.Zero)
            {
                Native.dJointSetFixed(id);
            }
        }

        public void Destroy()
        {
            if (id == IntPtr.Zero)
            {
                return;
            }
            Native.dJointDestroy(id);
            id = IntPtr.Zero;
        }
    }
}
