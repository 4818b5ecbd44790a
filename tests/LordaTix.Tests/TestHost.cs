using System;
using System.IO;
using LordaTix.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LordaTix.Tests
{
    /// <summary>Starts the game as the player does, in a fresh process state with its own prefs file.</summary>
    public static class TestHost
    {
        /// <summary>A fresh run that opens a scene as the player does; keepPrefs restarts on the last run's prefs.</summary>
        public static StringWriter Start(string scene, bool keepPrefs = false)
        {
            StringWriter output = Fresh(keepPrefs);
            Program.Start(scene);
            return output;
        }

        /// <summary>A fresh run with the start-up hooks called and no scene, for classes on objects of their own.</summary>
        public static StringWriter Bare()
        {
            StringWriter output = Fresh(false);
            Host.Boot(typeof(LordaTix.Core.LordaTixManager).Assembly);
            return output;
        }

        /// <summary>Taps the centre of the named object on screen, as the player's `click NAME` does.</summary>
        public static void Click(string name) => Assert.Null(Program.Run("click " + name));

        static StringWriter Fresh(bool keepPrefs)
        {
            if (!keepPrefs)
                Environment.SetEnvironmentVariable("LORDATIX_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "lordatix-test-" + Guid.NewGuid().ToString("N") + ".txt"));
            var output = new StringWriter();
            Host.Reset();
            Host.Out = output;
            Host.LogOut = TextWriter.Null;
            return output;
        }
    }
}
