/*
 * Runs the one-time launch setup and then always moves to the home scene once the company splash
 * has finished. The static booted flag sends later starts of this component straight to the splash
 * wait and home load. Integrity, settings, launch count and catalog setup are skipped on that
 * path.
 */
using System.Collections;
using EvriVel.Branding;
using LordaTix.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LordaTix
{
    public class BootInitializer : MonoBehaviour
    {
        [SerializeField] private CrossPromoCatalog crossPromoCatalog;
        static bool booted;
        static CrossPromoCatalog catalogInstance;
        public static CrossPromoCatalog Catalog => catalogInstance;

        IEnumerator Start()
        {
            MobileAdsService.EnsureExists();
            if (booted)
            {
                yield return EvriVelOfficialSplash.WaitForCompletion();
                SceneManager.LoadScene(SceneNames.Home);
                yield break;
            }

            IntegrityGuard.Initialize();
            LordaTixSettings.Initialize();
            LordaTixSettings.IncrementLaunchCount();
            if (crossPromoCatalog != null) catalogInstance = crossPromoCatalog;

            // The flag is set before the wait, so a reload of this scene during the splash still
            // takes the short path.
            booted = true;
            yield return EvriVelOfficialSplash.WaitForCompletion();
            SceneManager.LoadScene(SceneNames.Home);
        }
    }
}
