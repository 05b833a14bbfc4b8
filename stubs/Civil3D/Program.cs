// Stand-in for Autodesk Civil 3D: creates the subassembly named by its argument, as the host does, and calls its four methods.
using System;
using System.Reflection;

namespace Civil3D
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Type subassemblyType = Assembly.Load("Subassembly.Composer.CSharp").GetType("Subassembly." + args[0], true);
            object subassembly = Activator.CreateInstance(subassemblyType, true);
            foreach (string methodName in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                subassemblyType.GetMethod(methodName).Invoke(subassembly, null);
            }
        }
    }
}
