// Stand-in for Rewired's Player, the input library's per-player reader in Egging On. The axis reads
// are not inlined, so a Harmony patch takes hold.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Rewired
{
    public class Player
    {
        /// <summary>The raw axis values by action name, as the devices would report them.</summary>
        public readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetAxis(string actionName) => axes.TryGetValue(actionName, out var value) ? value : 0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetAxisRaw(string actionName) => axes.TryGetValue(actionName, out var value) ? value : 0f;
    }
}
