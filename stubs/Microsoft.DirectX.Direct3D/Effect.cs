// Stand-in for Managed DirectX's D3DX Effect: FromFile reads the effect file (a missing file
// throws) and nothing is compiled; Begin reports the passes the file declares and the passes
// draw nothing.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    public class Effect : IDisposable
    {
        readonly int passes;
        bool disposed;

        Effect(int passes)
        {
            this.passes = passes;
        }

        public static Effect FromFile(Device device, string sourceDataFile, Macro[] preprocessorDefines,
            Include includeFile, string skipConstants, ShaderFlags flags, EffectPool pool,
            out string compilationErrors)
        {
            string source = File.ReadAllText(FilePath.Local(sourceDataFile));
            compilationErrors = string.Empty;
            return new Effect(Math.Max(1, Regex.Matches(source, @"\bpass\b[^{;]*\{").Count));
        }

        public bool Disposed { get { return disposed; } }

        /// <summary>Returns the number of passes declared in the file (at least 1).</summary>
        public int Begin(int flags)
        {
            return passes;
        }

        public void BeginPass(int pass)
        {
        }

        public void EndPass()
        {
        }

        public void End()
        {
        }

        public void OnLostDevice()
        {
        }

        public void OnResetDevice()
        {
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public struct Macro
    {
    }

    public class Include
    {
    }

    public class EffectPool
    {
    }
}
