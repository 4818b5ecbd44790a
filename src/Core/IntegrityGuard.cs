/*
 * Records, once per session, whether the player is a development build and whether a managed
 * debugger is attached, and whether an application identifier is set. Initialize fills the flags
 * once and later calls return early. SessionIsSuspicious combines only the first two. Before
 * Initialize runs, every flag reads false.
 */
using System.Diagnostics;
using UnityEngine;

namespace LordaTix.Core
{
    /// <summary>
    /// Passive, in-memory session hint about the process context we launched into.
    /// Never persisted.
    /// </summary>
    public static class IntegrityGuard
    {
        public static bool Initialized { get; private set; }
        public static bool DevBuildSuspected { get; private set; }
        public static bool DebuggerSuspected { get; private set; }
        public static bool BundleIdResolved { get; private set; }

        public static bool SessionIsSuspicious => DevBuildSuspected || DebuggerSuspected;

        public static void Initialize()
        {
            if (Initialized)
            {
                return;
            }

            // Debug.isDebugBuild is true in the editor and in development builds.
            DevBuildSuspected = UnityEngine.Debug.isDebugBuild;

            // If reading Debugger.IsAttached throws, the code counts that as no debugger.
            try
            {
                DebuggerSuspected = Debugger.IsAttached;
            }
            catch
            {
                DebuggerSuspected = false;
            }

            BundleIdResolved = !string.IsNullOrEmpty(Application.identifier);
            Initialized = true;
        }

        /// <summary>
        /// Clears the flags at startup so that, with domain reloading disabled, a new play session
        /// runs Initialize again instead of keeping the previous session's values.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetOnDomainReload()
        {
            Initialized = false;
            DevBuildSuspected = false;
            DebuggerSuspected = false;
            BundleIdResolved = false;
        }
    }
}
