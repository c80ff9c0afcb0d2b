// Stand-in for the ODE .NET binding, over libode: a hinge-2 joint (dJointCreateHinge2), the
// car's wheel axle: Axis1 steers (with suspension along it), Axis2 spins the wheel.
using System;
using Microsoft.DirectX;

namespace ODE.Joints
{
    public class Hinge2
    {
        internal IntPtr id;
        // ODE's starting axes; both are given to dJointSetHinge2Axes together, because ODE
        // aborts when the two axes are ever parallel, as setting Axis1 alone to ODE's current
        // Axis2 would make them.
        readonly double[] axis1 = { 1, 0, 0, 0 };
        readonly double[] axis2 = { 0, 1, 0, 0 };

        public Hinge2(World world)
        {
            Native.Init();
            id = Native.dJointCreateHinge2(world.id, IntPtr.Zero);
        }

        public void Attach(Body a, Body b)
        {
            Joint.Attach(id, a, b);
        }

        public Vector3 Anchor
        {
            set
            {
                if (id != IntPtr.Zero)
                {
                    Native.dJointSetHinge2Anchor(id, value.X, value.Y, value.Z);
                }
            }
        }

        public Vector3 Axis1
        {
            set { SetAxis(axis1, value); }
        }

        public Vector3 Axis2
        {
            set { SetAxis(axis2, value); }
        }

        /// <summary>
        /// Stores the axis and hands both to ODE; while they are parallel (between setting one
        /// and the other) ODE is left with its previous pair.
        /// </summary>
        void SetAxis(double[] axis, Vector3 value)
        {
            axis[0] = value.X;
            axis[1] = value.Y;
            axis[2] = value.Z;
            double cx = axis1[1] * axis2[2] - axis1[2] * axis2[1];
            double cy = axis1[2] * axis2[0] - axis1[0] * axis2[2];
            double cz = axis1[0] * axis2[1] - axis1[1] * axis2[0];
            double l1 = axis1[0] * axis1[0] + axis1[1] * axis1[1] + axis1[2] * axis1[2];
            double l2 = axis2[0] * axis2[0] + axis2[1] * axis2[1] + axis2[2] * axis2[2];
            if (id != IntPtr.Zero && cx * cx + cy * cy + cz * cz > 1e-6 * l1 * l2)
            {
                Native.dJointSetHinge2Axes(id, axis1, axis2);
            }
        }

        /// <summary>Raising LoStop above HiStop raises HiStop first, so equal stops can be set in either order.</summary>
        public float LoStop
        {
            get { return Get(Native.dParamLoStop); }
            set
            {
                if (value > Get(Native.dParamHiStop))
                {
                    Set(Native.dParamHiStop, value);
                }
                Set(Native.dParamLoStop, value);
            }
        }

        /// <summary>Lowering HiStop below LoStop lowers LoStop first.</summary>
        public float HiStop
        {
            get { return Get(Native.dParamHiStop); }
            set
            {
                if (value < Get(Native.dParamLoStop))
                {
                    Set(Native.dParamLoStop, value);
                }
                Set(Native.dParamHiStop, value);
            }
        }

        /// <summary>Force limit of the axis-1 (steering) motor (dParamFMax).</summary>
        public float MaxForce
        {
            get { return Get(Native.dParamFMax); }
            set { Set(Native.dParamFMax, value); }
        }

        /// <summary>Force limit of the axis-2 (wheel) motor (dParamFMax2).</summary>
        public float MaxForce2
        {
            get { return Get(Native.dParamFMax2); }
            set { Set(Native.dParamFMax2, value); }
        }

        /// <summary>Target speed of the axis-2 (wheel) motor (dParamVel2).</summary>
        public float Velocity2
        {
            get { return Get(Native.dParamVel2); }
            set { Set(Native.dParamVel2, value); }
        }

        public float StopERP
        {
            get { return Get(Native.dParamStopERP); }
            set { Set(Native.dParamStopERP, value); }
        }

        public float StopCFM
        {
            get { return Get(Native.dParamStopCFM); }
            set { Set(Native.dParamStopCFM, value); }
        }

        public float SuspensionCFM
        {
            get { return Get(Native.dParamSuspensionCFM); }
            set { Set(Native.dParamSuspensionCFM, value); }
        }

        /// <summary>The steering angle about Axis1 (dJointGetHinge2Angle1).</summary>
        public float Angle1
        {
            get { return id == IntPtr.Zero ? 0 : (float)Native.dJointGetHinge2Angle1(id); }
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

        float Get(int parameter)
        {
            return id == IntPtr.Zero ? 0 : (float)Native.dJointGetHinge2Param(id, parameter);
        }

        void Set(int parameter, float value)
        {
            if (id != IntPtr.Zero)
            {
                Native.dJointSetHinge2Param(id, parameter, value);
            }
        }
    }
}
