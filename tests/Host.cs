// Test helpers: the plug-in is loaded once per process, as the start loads it; each test starts
// a new run and reads the stand-in's log.
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Bulma;
using RoR2;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bulma.Tests
{
    static class Host
    {
        static Host()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Log.echo = false;
            Chainloader.Load(typeof(MainPlugin));
            loadedChance = MainPlugin.dragonballPercentage.Value;
        }

        /// <summary>The drop chance as loaded, with no config file in the test folder.</summary>
        public static readonly int loadedChance;

        public static SurvivorDef Survivor => Catalog.survivors.Single();

        /// <summary>A new run with the survivor in her main state; the log starts empty.</summary>
        public static CharacterBody NewRun(uint skin = 0)
        {
            MainPlugin.dragonballPercentage.Value = loadedChance;
            CharacterBody body = Game.StartRun(Survivor, skin);
            Game.Wait(0.1f);
            Log.lines.Clear();
            return body;
        }

        public static void Press(Game.Button button, float seconds = 0f) => Game.Hold(button, seconds);

        public static string[] Lines(string prefix) => Log.lines.Where(l => l.StartsWith(prefix)).ToArray();

        public static string State(CharacterBody body, string machine) => EntityStateMachine.FindByCustomName(body.gameObject, machine).state.GetType().Name;

        public static bool Shown(CharacterBody body, string child) =>
            body.GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>().FindChild(child).gameObject.activeInHierarchy;

        /// <summary>Runs the start with that input in that folder and returns what it printed.</summary>
        public static string RunExample(string input, string folder, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "Example.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }
}
