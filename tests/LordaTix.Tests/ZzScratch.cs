using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LordaTix.Core;
using Xunit;
namespace LordaTix.Tests
{
    public class ZzScratch
    {
        static List<(FieldInfo f, object v)> initial;
        static void ResetStatics()
        {
            if (initial == null)
            {
                initial = new List<(FieldInfo, object)>();
                foreach (Type t in typeof(LordaTixManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) initial.Add((f, f.GetValue(null)));
                }
            }
            foreach (var (f, v) in initial) f.SetValue(null, v);
        }
        [Fact]
        public void Scratch()
        {
            ResetStatics();
            TestHost.Start("00_Boot"); UnityEngine.Host.Wait(5f);
            Assert.Equal(1, LordaTixSettings.LaunchCount);
            LordaTixSettings.SfxOn = false;
            ResetStatics();
            TestHost.Start("00_Boot", keepPrefs: true); UnityEngine.Host.Wait(5f);
            Assert.Equal(2, LordaTixSettings.LaunchCount);
            Assert.False(LordaTixSettings.SfxOn);
            ResetStatics();
            TestHost.Start("02_Home");
            Assert.True(LordaTixSettings.SfxOn);
        }
    }
}
