using System;
using System.IO;
using System.Linq;
using ChatsRevenge.Patches;
using ChatsRevenge.Utils;
using UnityEngine;
using Xunit;

// The plug-in binds its port and patches the game once for the whole run, and its state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs on a fresh copy of the example's level, with the plug-in loaded as the example loads it.
public abstract class LevelTest
{
    protected readonly StringWriter output = new StringWriter();
    protected readonly PlayerAvatar streamer, teammate;

    static LevelTest() => Host.LoadPlugin();

    protected LevelTest()
    {
        Host.BuildLevel();
        Host.StartLevel();
        PlayerPatches.immune = PlayerPatches.lightsoff = false;
        streamer = GameDirector.instance.PlayerList[0];
        teammate = GameDirector.instance.PlayerList[1];
        Console.SetOut(TextWriter.Synchronized(output));
    }

    // As the socket hands a packet on.
    protected static void Send(string command, int value = 0) => API.ProcessInput($"1;{command};viewer;False;0;{value}");

    protected static int Health(PlayerAvatar player) => (int)API.GetInternalField(player.playerHealth, "health");

    protected static GameObject[] Spawned(string tag) =>
        GameObject.FindGameObjectsWithTag(tag).Where(obj => obj.name.StartsWith("Item") || obj.name.StartsWith("Enemy")).ToArray();
}
