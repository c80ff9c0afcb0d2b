// Stand-in for the ODE .NET binding, over libode: a mass (dMass: mass, centre dVector3, inertia
// dMatrix3 = 17 doubles), filled by ODE's dMassSet...Total functions. A total of zero or less
// leaves it empty, and Body.Mass skips an empty mass.
namespace ODE
{
    public sealed class Mass
    {
        internal readonly double[] data = new double[17];

        Mass()
        {
            Native.Init();
        }

        public static Mass BoxTotal(float total, float lx, float ly, float lz)
        {
            Mass m = new Mass();
            if (total > 0)
            {
                Native.dMassSetBoxTotal(m.data, total, lx, ly, lz);
            }
            return m;
        }

        public static Mass SphereTotal(float total, float radius)
        {
            Mass m = new Mass();
            if (total > 0)
            {
                Native.dMassSetSphereTotal(m.data, total, radius);
            }
            return m;
        }

        /// <summary>direction: 1 = x, 2 = y, 3 = z (dMassSetCapsuleTotal).</summary>
        public static Mass CappedCylinderTotal(float total, int direction, float radius, float length)
        {
            Mass m = new Mass();
            if (total > 0)
            {
                Native.dMassSetCapsuleTotal(m.data, total, direction, radius, length);
            }
            return m;
        }
    }
}
