/*
 * Reports both host status and scene readiness as whether the locator can currently find the
 * player's egg.
 */
using TiktokCraft.ModCore;
using UnityEngine;

namespace TiktokCraft.EggingOn;

public sealed class EggingOnHostGate : IHostGate
{
    private readonly PlayerEggLocator _locator;

    public EggingOnHostGate(PlayerEggLocator locator) => _locator = locator;

    public bool IsHost => _locator.TryFind(out _);
    public bool SceneReady => _locator.TryFind(out _);
}
