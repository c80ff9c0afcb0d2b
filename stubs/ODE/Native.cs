// Stand-in for the ODE .NET binding, over libode: the P/Invoke declarations into Debian's libode
// (libode.so.8, built in double precision, so dReal is double) and the conversions between ODE's
// arrays and Direct3D's Vector3 and Matrix.
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;

namespace ODE
{
    /// <summary>
    /// Declares the libode entry points and the parameter numbers that the geom, joint and mass
    /// classes call, plus the helpers that turn ODE's double arrays into Direct3D values and back.
    /// Init runs dInitODE2 once for the process under a lock and throws unless the library reports
    /// double precision. It then allocates ODE's per-thread data once per calling thread, which the
    /// thread-static flag tracks. ToMatrix and ToOde move the rotation between ODE's three padded
    /// rows and Direct3D's Matrix by transposing it. ToMatrix gives identity for a null pointer,
    /// and ToVector gives a zero vector.
    /// </summary>
    internal static class Native
    {
        const string Lib = "libode.so.8";

        // Parameter numbers of common.h (D_ALL_PARAM_NAMES; the second axis adds dParamGroup 0x100).
        internal const int dParamLoStop = 0, dParamHiStop = 1, dParamFMax = 5, dParamStopERP = 9,
            dParamStopCFM = 10, dParamSuspensionCFM = 12, dParamVel2 = 0x102, dParamFMax2 = 0x105;

        static readonly object initLock = new object();
        static bool initialized;
        [ThreadStatic] static bool threadReady;

        /// <summary>Initializes ODE once and gives the calling thread its ODE data.</summary>
        internal static void Init()
        {
            if (threadReady)
            {
                return;
            }
            lock (initLock)
            {
                if (!initialized)
                {
                    if (dInitODE2(0) == 0)
                    {
                        throw new InvalidOperationException("dInitODE2 failed: libode could not be initialized.");
                    }
                    if (dCheckConfiguration("ODE_double_precision") != 1)
                    {
                        throw new InvalidOperationException(
                            "libode.so.8 is not built in double precision (dCheckConfiguration(\"ODE_double_precision\") != 1); this binding passes dReal as double.");
                    }
                    initialized = true;
                }
            }
            dAllocateODEDataForThread(0xFFFFFFFFu); // dAllocateMaskAll
            threadReady = true;
        }

        internal static Vector3 ToVector(IntPtr dReal3)
        {
            if (dReal3 == IntPtr.Zero)
            {
                return Vector3.Empty;
            }
            double[] v = new double[3];
            Marshal.Copy(dReal3, v, 0, 3);
            return new Vector3((float)v[0], (float)v[1], (float)v[2]);
        }

        internal static Vector3 ToVector(double[] v)
        {
            return new Vector3((float)v[0], (float)v[1], (float)v[2]);
        }

        internal static double[] ToArray(Vector3 v)
        {
            return new double[] { v.X, v.Y, v.Z, 0 };
        }

        /// <summary>ODE's dMatrix3 (3 rows of 4, column vectors) to Direct3D's row-vector Matrix: M[i][j] = R[j*4+i].</summary>
        internal static Matrix ToMatrix(IntPtr dMatrix3)
        {
            Matrix m = Matrix.Identity;
            if (dMatrix3 == IntPtr.Zero)
            {
                return m;
            }
            double[] r = new double[12];
            Marshal.Copy(dMatrix3, r, 0, 12);
            m.M11 = (float)r[0]; m.M12 = (float)r[4]; m.M13 = (float)r[8];
            m.M21 = (float)r[1]; m.M22 = (float)r[5]; m.M23 = (float)r[9];
            m.M31 = (float)r[2]; m.M32 = (float)r[6]; m.M33 = (float)r[10];
            return m;
        }

        /// <summary>Direct3D's Matrix (its 3x3 rotation part) to ODE's dMatrix3: R[j*4+i] = M[i][j].</summary>
        internal static double[] ToOde(Matrix m)
        {
            return new double[]
            {
                m.M11, m.M21, m.M31, 0,
                m.M12, m.M22, m.M32, 0,
                m.M13, m.M23, m.M33, 0,
            };
        }

        // odeinit.h, common.h
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dInitODE2(uint flags);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dAllocateODEDataForThread(uint flags);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dCheckConfiguration(string token);

        // objects.h: world
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dWorldCreate();
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dWorldSetAutoDisableFlag(IntPtr w, int flag);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dWorldSetERP(IntPtr w, double erp);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dWorldSetGravity(IntPtr w, double x, double y, double z);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dWorldGetGravity(IntPtr w, [Out] double[] gravity);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dWorldStep(IntPtr w, double stepsize);

        // objects.h: body
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dBodyCreate(IntPtr w);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dBodyDestroy(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dBodySetMass(IntPtr b, double[] mass);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dBodyGetLinearVel(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dBodyGetAngularVel(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dBodyGetRotation(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dBodyEnable(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dBodyDisable(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dBodyIsEnabled(IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dBodyAddForce(IntPtr b, double fx, double fy, double fz);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dBodyAddTorque(IntPtr b, double fx, double fy, double fz);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dAreConnectedExcluding(IntPtr b1, IntPtr b2, int jointType);

        // mass.h (dMass = mass, dVector3 c, dMatrix3 I: 17 doubles)
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dMassCheck(double[] m);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dMassSetBoxTotal([In, Out] double[] m, double total, double lx, double ly, double lz);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dMassSetSphereTotal([In, Out] double[] m, double total, double radius);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dMassSetCapsuleTotal([In, Out] double[] m, double total, int direction, double radius, double length);

        // objects.h: joints
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dJointGroupCreate(int maxSize);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointGroupEmpty(IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dJointCreateContact(IntPtr w, IntPtr g, ref Joints.DContact contact);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dJointCreateHinge2(IntPtr w, IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dJointCreateFixed(IntPtr w, IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointAttach(IntPtr j, IntPtr b1, IntPtr b2);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointDestroy(IntPtr j);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointSetFixed(IntPtr j);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointSetHinge2Anchor(IntPtr j, double x, double y, double z);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointSetHinge2Axes(IntPtr j, double[] axis1, double[] axis2);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dJointSetHinge2Param(IntPtr j, int parameter, double value);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern double dJointGetHinge2Param(IntPtr j, int parameter);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern double dJointGetHinge2Angle1(IntPtr j);

        // collision.h, collision_space.h
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void NearCallback(IntPtr data, IntPtr o1, IntPtr o2);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dHashSpaceCreate(IntPtr parent);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dSpaceAdd(IntPtr s, IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dSpaceRemove(IntPtr s, IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dSpaceCollide(IntPtr s, IntPtr data, NearCallback callback);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dCollide(IntPtr o1, IntPtr o2, int flags, [In, Out] Joints.DContactGeom[] contacts, int skip);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomDestroy(IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomSetBody(IntPtr g, IntPtr b);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomSetPosition(IntPtr g, double x, double y, double z);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dGeomGetPosition(IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomSetRotation(IntPtr g, double[] r);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dGeomGetRotation(IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dGeomGetSpace(IntPtr g);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern int dGeomIsEnabled(IntPtr g);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dCreateBox(IntPtr space, double lx, double ly, double lz);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dCreateSphere(IntPtr space, double radius);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dCreateCapsule(IntPtr space, double radius, double length);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dCreateRay(IntPtr space, double length);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomRaySet(IntPtr ray, double px, double py, double pz, double dx, double dy, double dz);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dCreatePlane(IntPtr space, double a, double b, double c, double d);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomPlaneSetParams(IntPtr plane, double a, double b, double c, double d);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomPlaneGetParams(IntPtr plane, [Out] double[] result);

        // collision_trimesh.h (dTriIndex is 32-bit in this build)
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern IntPtr dGeomTriMeshDataCreate();
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)] internal static extern void dGeomTriMeshDataDestroy(IntPtr data);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void dGeomTriMeshDataBuildDouble(IntPtr data, IntPtr vertices, int vertexStride, int vertexCount,
            IntPtr indices, int indexCount, int triStride);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr dCreateTriMesh(IntPtr space, IntPtr data, IntPtr callback, IntPtr arrayCallback, IntPtr rayCallback);
    }
}
