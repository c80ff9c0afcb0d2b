// Stand-in for the ODE .NET binding, over libode: a joint group (dJointGroupID) holding the
// contact joints of one step.
using System;

namespace ODE.Joints
{
    public class JointGroup
    {
        internal IntPtr id;

        public JointGroup()
        {
            Native.Init();
            id = Native.dJointGroupCreate(0);
        }

        /// <summary>Destroys every joint in the group (dJointGroupEmpty).</summary>
        public void Clear()
        {
            Native.dJointGroupEmpty(id);
        }
    }
}
