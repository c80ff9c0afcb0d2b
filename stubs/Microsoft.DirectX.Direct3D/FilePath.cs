// Part of the stand-in for Managed DirectX's Direct3D/D3DX: the game names its files with
// backslashes ("data\\gui\\x.dds"); off Windows they are turned into the platform's separator
// before any file is opened.
using System.IO;

namespace Microsoft.DirectX.Direct3D
{
    internal static class FilePath
    {
        public static string Local(string path)
        {
            if (path == null || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
