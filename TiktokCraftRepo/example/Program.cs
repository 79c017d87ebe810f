// Does the host's part for the R.E.P.O. plugin: loads the stand-in level, adds the plugin to a
// GameObject as BepInEx does, and steps frames about 60 times a second until it is stopped.
using System.Threading;
using TiktokCraft.Repo;
using UnityEngine;

RepoLevel.Load();
new GameObject("BepInEx_Manager").AddComponent<RepoRuntime>();
while (true)
{
    EngineLoop.Step();
    Thread.Sleep(16);
}
