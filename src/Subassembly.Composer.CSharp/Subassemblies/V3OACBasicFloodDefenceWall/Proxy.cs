/*
 * Builds a helper assembly from a template file beside the running executable, then forwards calls
 * to it by reflection. The static constructor first decides whether to compile: when the DLL
 * beside the executing assembly is missing, or when the template was written after the DLL. It
 * fills the template's placeholders with this class's name, a file key and a version, compiles the
 * result into that DLL and then loads it. Loading looks up four methods on a named type, caches
 * them and creates one shared instance, which every public method invokes with no arguments.
 */
using System;
using System.IO;
using Microsoft.CSharp;
using System.Reflection;
using System.CodeDom.Compiler;

namespace Subassembly
{
    internal class V3OACBasicFloodDefenceWall
    {
        /// <summary>
        /// The single instance shared by every wrapper object; it and the cached methods below stay
        /// null if loading fails.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;
 
        static V3OACBasicFloodDefenceWall()
        {
            string executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dllFile = Path.Combine(executingAssemblyPath, "6377ade632ea47089c4da39f5f80b4be_Proxy.dll");
            string executablePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFile = Path.Combine(executablePath, "ProxyDllTemplate.tpl");

            bool bNeedToCompile = false;
            if (!File.Exists(dllFile))
            {
                bNeedToCompile = true;
            }
            else
            {
                // If the DLL exists but no template is present, the existing DLL is loaded as is,
                // with no date check.
                if (File.Exists(templateFile))
                {
                    DateTime dtDll = File.GetLastWriteTime(dllFile);
                    DateTime dtTemplate = File.GetLastWriteTime(templateFile);
                    // For example, a DLL written before the template was last edited is older, so
                    // it is rebuilt.
                    if (dtDll < dtTemplate)
                    {
                        bNeedToCompile = true;
                    }
                }
                else
                {
                    InitializeMethods(dllFile);
                    return;
                }
            }

            if (bNeedToCompile)
            {
                // Reached only when a compile is needed; if the template is absent here,
                // ReadAllText throws out of the static constructor.
                string sourceCodes = File.ReadAllText(templateFile);
                sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "V3OACBasicFloodDefenceWall");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "6377ade632ea47089c4da39f5f80b4be");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "11.0.584.0");

                const string WindowsFormsAssemblyName = "System.Windows.Forms.dll";
                const string LinqAssemblyName = "Microsoft.CSharp.dll";
                const string MscorlibAssemblyName = "System.dll";
                string[] assembliesReferenced = new[] { WindowsFormsAssemblyName, LinqAssemblyName, MscorlibAssemblyName };

                // The stale DLL is removed before compiling so the compiler writes a fresh file at
                // the same path.
                if (File.Exists(dllFile))
                {
                    File.Delete(dllFile);
                }

                CompileCodes(sourceCodes, assembliesReferenced, dllFile);
            }

            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any failure while loading, finding the type or creating the instance is swallowed,
            // leaving the static fields null.
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // throwOnError is true, so a missing type raises an exception that the catch below
                // absorbs.
                Type classType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.V3OACBasicFloodDefenceWall", true);

                _DrawMethod = classType.GetMethod("Draw");
                _GetLogicalNamesMethod = classType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = classType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = classType.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(classType);
            }
            catch (Exception)
            {
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks the compiler to include debug information.
            CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;

            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
                // A compile error throws; from the static constructor this surfaces to callers as
                // a TypeInitializationException.
                if (cr.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + cr.Errors.ToString());
                }
            }
        }
        /// <summary>
        /// Each forwarding method passes no arguments and discards the invoked method's return
        /// value.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
         
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
         
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
         
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
