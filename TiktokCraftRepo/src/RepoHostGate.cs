/*
 * Reports host status, meaning single player or the Photon master client in a connected room, and
 * whether a generated level with local player and controller is ready.
 */
using Photon.Pun;
using TiktokCraft.ModCore;

namespace TiktokCraft.Repo;

public sealed class RepoHostGate : IHostGate
{
    public bool IsHost => GameManager.instance != null &&
        (!SemiFunc.IsMultiplayer() || (PhotonNetwork.IsConnected && PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient));

    public bool SceneReady => LevelGenerator.Instance != null && LevelGenerator.Instance.Generated &&
        SemiFunc.RunIsLevel() && PlayerAvatar.instance != null && PlayerController.instance != null;
}
