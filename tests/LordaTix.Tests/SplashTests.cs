using System.Linq;
using EvriVel.Branding;
using UnityEngine;
using Xunit;

namespace LordaTix.Tests
{
    /// <summary>The company splash as the game runs it: started by the start-up hooks, timed on the simulated clock.</summary>
    public class SplashTests
    {
        static string[] Drawn() => Host.ScreenText().Split('\n').Where(l => l.StartsWith("gui texture")).ToArray();

        [Fact]
        public void SplashCoversTheFirstScenesFadesTheLogoAndCompletesOnce()
        {
            TestHost.Bare();
            int completed = 0;
            EvriVelOfficialSplash.Completed += () => completed++;
            var waiter = EvriVelOfficialSplash.WaitForCompletion();
            Host.RegisterScene("Empty", () => { });
            Host.LoadScene("Empty");
            Host.Step();
            Assert.Contains("Background", Assert.Single(Drawn())); // settling: no logo yet
            Host.LoadScene("Empty");                               // the splash outlives a scene change
            Host.Wait(0.9f);                                       // fade-in done, holding
            Assert.Equal(2, Drawn().Length);
            Assert.Contains(Drawn(), l => l.Contains("Logo") && l.EndsWith("alpha 1.00"));
            Assert.True(waiter.MoveNext());
            Assert.Equal(0, completed);
            Host.Wait(1.4f);                                       // hold and fade-out over (2 s in all)
            Assert.Empty(Drawn());
            Assert.Equal(1, completed);
            Assert.True(EvriVelOfficialSplash.HasFinished);
            Assert.False(waiter.MoveNext());
            Host.Wait(1f);
            Assert.Equal(1, completed);
        }
    }
}
