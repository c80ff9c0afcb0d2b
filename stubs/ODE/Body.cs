// Stand-in for the ODE .NET binding, over libode: a rigid body (dBodyID). A destroyed body has a
// zero handle; its members then do nothing and read as zero, and a second Destroy is harmless.
using System;
using Microsoft.DirectX;
using ODE.Joints;

namespace ODE
{
    public class Body
    {
        internal IntPtr id;

        public Body(World world)
        {
            Native.Init();
            id = Native.dBodyCreate(world.id);
        }

        /// <summary>
        /// dBodySetMass. A mass ODE would reject (zero or negative, e.g. a static model created
        /// with mass 0) is skipped, keeping the body's default mass, because ODE aborts the
        /// process on it.
        /// </summary>
        public Mass Mass
        {
            set
            {
                if (id == IntPtr.Zero || value == null || !(value.data[0] > 0) || Native.dMassCheck(value.data) == 0)
                {
                    return;
                }
                Native.dBodySetMass(id, value.data);
            }
        }

        public Vector3 Velocity
        {
            get { return id == IntPtr.Zero ? Vector3.Empty : Native.ToVector(Native.dBodyGetLinearVel(id)); }
        }

        public Vector3 AngularVelocity
        {
            get { return id == IntPtr.Zero ? Vector3.Empty : Native.ToVector(Native.dBodyGetAngularVel(id)); }
        }

        public Matrix Rotation
        {
            get { return id == IntPtr.Zero ? Matrix.Identity : Native.ToMatrix(Native.dBodyGetRotation(id)); }
        }

        public bool Enabled
        {
            get { return id != IntPtr.Zero && Native.dBodyIsEnabled(id) != 0; }
            set
            {
                if (id == IntPtr.Zero)
                {
                    return;
                }
                if (value)
                {
                    Native.dBodyEnable(id);
                }
                else
                {
                    Native.dBodyDisable(id);
                }
            }
        }

        /// <summary>Adds a force of -k times the current linear velocity (for the next step).</summary>
        public void ApplyLinearVelocityDrag(float k)
        {
            if (id == IntPtr.Zero)
            {
                return;
            }
            Vector3 v = Velocity;
            Native.dBodyAddForce(id, -k * v.X, -k * v.Y, -k * v.Z);
        }

        /// <summary>Adds a torque of -k times the current angular velocity (for the next step).</summary>
        public void ApplyAngularVelocityDrag(float k)
        {
            if (id == IntPtr.Zero)
            {
                return;
            }
            Vector3 w = AngularVelocity;
            Native.dBodyAddTorque(id, -k * w.X, -k * w.Y, -k * w.Z);
        }

        /// <summary>True when the bodies are joined by a joint not of the excluded type (dAreConnectedExcluding).</summary>
        public bool ConnectedTo(Body other, JointType excluded)
        {
            if (id == IntPtr.Zero || other == null || other.id == IntPtr.Zero)
            {
                return false;
            }
            return Native.dAreConnectedExcluding(id, other.id, (int)excluded) != 0;
        }

        /// <summary>dBodyDestroy: geoms on it are detached, its joints are left attached to nothing.</summary>
        public void Destroy()
        {
            if (id == IntPtr.Zero)
            {
                return;
            }
            Native.dBodyDestroy(id);
            id = IntPtr.Zero;
        }
    }
}
