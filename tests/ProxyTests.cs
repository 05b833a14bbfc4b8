using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    public class ProxyTests : IDisposable
    {
        /// <summary>
        /// Each output line of a successful run must be a called method's name followed by exactly
        /// this text.
        /// </summary>
        private const string LineAfterMethodName = " V3OACBasicFloodDefenceWall 6377ade632ea47089c4da39f5f80b4be.xaml 11.0.584.0";
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _dllFile;
        private readonly string _templateFile;

        public ProxyTests()
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in new[] { "Civil3D.exe", "Subassembly.Composer.CSharp.dll", "ProxyDllTemplate.tpl" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
            }
            // The proxy a run is expected to build; tests check that it exists, compare dates
            // against it, or delete it.
            _dllFile = Path.Combine(_folder, "6377ade632ea47089c4da39f5f80b4be_Proxy.dll");
            _templateFile = Path.Combine(_folder, "ProxyDllTemplate.tpl");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private (int exitCode, string output) Start()
        {
            var startInfo = new ProcessStartInfo("mono", "Civil3D.exe V3OACBasicFloodDefenceWall")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(startInfo))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither full pipe can stall the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact]
        public void HostCallsReachTheCompiledClassInOrder()
        {
            var (exitCode, output) = Start();

            Assert.Equal(0, exitCode);
            // Non-empty lines are paired with the names in order, so there must be exactly four,
            // in this order.
            Assert.Equal(new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" },
                output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries), (method, line) => line == method + LineAfterMethodName);
            Assert.True(File.Exists(_dllFile));
        }

        [Fact]
        public void ProxyIsCompiledAgainOnlyWhenTheTemplateIsNewer()
        {
            Start();
            // A recompiled proxy would now print "changed" where the version was.
            File.WriteAllText(_templateFile, File.ReadAllText(_templateFile).Replace("%Version_Proxy%", "changed"));

            // The template is older than the proxy, so the old proxy is reused and its output is
            // unchanged.
            File.SetLastWriteTime(_templateFile, File.GetLastWriteTime(_dllFile).AddHours(-1));
            Assert.Contains("Draw" + LineAfterMethodName, Start().output);

            File.SetLastWriteTime(_templateFile, File.GetLastWriteTime(_dllFile).AddHours(1));
            Assert.Contains("Draw V3OACBasicFloodDefenceWall 6377ade632ea47089c4da39f5f80b4be.xaml changed", Start().output);
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsTheRun()
        {
            File.WriteAllText(_templateFile, "not C#");

            var (exitCode, output) = Start();

            Assert.NotEqual(0, exitCode);
            Assert.Contains("Failed to compile assembly from source!", output);
        }

        [Fact]
        public void ProxyWithoutTemplateIsLoadedAsItIs()
        {
            Start();
            File.Delete(_templateFile);

            var (exitCode, output) = Start();

            Assert.Equal(0, exitCode);
            Assert.Contains("Draw" + LineAfterMethodName, output);

            // With both the template and the proxy gone, the run has nothing to load or build, so
            // it fails.
            File.Delete(_dllFile);
            Assert.NotEqual(0, Start().exitCode);
        }
    }
}
