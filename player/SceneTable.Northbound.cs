// The scene table's Wena-Tera scene: Northbound, one root object with VoyageGame.
using LordaTix.Voyage;
using UnityEngine;

namespace LordaTix.Player
{
    public static partial class SceneTable
    {
        static void RegisterNorthbound()
        {
            // VoyageGame builds its own canvas and EventSystem; the scene holds nothing else.
            Host.RegisterScene(Northbound, () => new GameObject("Northbound", typeof(VoyageGame)));
        }
    }
}
