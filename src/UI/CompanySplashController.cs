using System.Collections;
using EvriVel.Branding;
using LordaTix.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LordaTix.UI
{
    /// <summary>
    /// Scene controller for the company splash screen.
    ///
    /// The branding sequence lives in <see cref="EvriVelOfficialSplash"/>;
    /// this scene only waits for it to finish before moving on to the game's
    /// Home scene.
    /// </summary>
    public class CompanySplashController : MonoBehaviour
    {
        private IEnumerator Start()
        {
            yield return EvriVelOfficialSplash.WaitForCompletion();

            // Runs only after the splash coroutine finishes, so the Home scene never loads over
            // the branding sequence.
            SceneManager.LoadScene(SceneNames.Home);
        }
    }
}
