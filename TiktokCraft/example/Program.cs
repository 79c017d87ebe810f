// Does the host's part for the Egging On plugin: loads the stand-in level, adds the plugin to a
// GameObject as BepInEx does, and steps frames about 60 times a second until it is stopped.
using System.Threading;
using TiktokCraft.EggingOn;
using UnityEngine;

EggingOnLevel.Load();
new GameObject("BepInEx_Manager").AddComponent<EggingOnPlugin>();
while (true)
{
    EngineLoop.Step();
    Thread.Sleep(16);
}
