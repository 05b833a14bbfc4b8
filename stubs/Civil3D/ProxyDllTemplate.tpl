// Stand-in for ProxyDllTemplate.tpl, which Subassembly Composer installs beside Civil 3D: it names each call and draws nothing; the real runtime is Autodesk's.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Write(string methodName)
        {
            Console.WriteLine(methodName + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
        }

        public void Draw() { Write("Draw"); }

        public void GetLogicalNames() { Write("GetLogicalNames"); }

        public void GetOutputParameters() { Write("GetOutputParameters"); }

        public void GetInputParameters() { Write("GetInputParameters"); }
    }
}
