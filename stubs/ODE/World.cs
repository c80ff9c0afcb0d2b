// Stand-in for the ODE .NET binding, over libode: the dynamics world (dWorldID).
using System;
using Microsoft.DirectX;

namespace ODE
{
    public class World
    {
        internal IntPtr id;

        public World()
        {
            Native.Init();
            id = Native.dWorldCreate();
        }

        /// <summary>Bodies that come to rest are disabled automatically (dWorldSetAutoDisableFlag).</summary>
        public bool AutoDisable
        {
            set { Native.dWorldSetAutoDisableFlag(id, value ? 1 : 0); }
        }

        public float ERP
        {
            set { Native.dWorldSetERP(id, value); }
        }

        public Vector3 Gravity
        {
            get
            {
                double[] g = new double[4];
                Native.dWorldGetGravity(id, g);
                return Native.ToVector(g);
            }
            set { Native.dWorldSetGravity(id, value.X, value.Y, value.Z); }
        }

        /// <summary>One dWorldStep of dt seconds; a step of zero or less does nothing (ODE aborts on it).</summary>
        public void TimeStep(float dt)
        {
            if (dt > 0)
            {
                Native.Init();
                Native.dWorldStep(id, dt);
            }
        }
    }
}
