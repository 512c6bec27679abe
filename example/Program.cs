// Plays the host's part, as the game with BepInEx would: builds a small level in the stand-ins of stubs/, loads the
// plug-in and runs the game's loop ten times a second until it is stopped.
using System.Threading;
using ChatsRevenge;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public static FlashlightController flashlight;

    public static void BuildLevel()
    {
        SceneManager.LoadScene("Level 1");
        PhotonNetwork.IsConnected = PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.CurrentRoom = new Room { Name = "Stream" };
        PhotonNetwork.LocalPlayer = new Player { ActorNumber = 1, NickName = "Streamer" };
        new GameObject("Game Director").AddComponent<GameDirector>().levelName = "Level 1";
        new GameObject("Shop").AddComponent<ShopManager>();
        PlayerAvatar streamer = PlayerAvatar.Create("Streamer", "76561190000000001", 40, 100, PhotonNetwork.LocalPlayer, new Vector3(0, 0, 0));
        streamer.gameObject.AddComponent<PlayerController>().playerAvatarScript = streamer;
        PlayerAvatar.Create("Teammate", "76561190000000002", 100, 100, new Player { ActorNumber = 2, NickName = "Teammate" }, new Vector3(8, 0, 6));
        flashlight = new GameObject("Flashlight").AddComponent<FlashlightController>();
        Object.Instantiate(Resources.Load<GameObject>("Valuables/01 Tiny/Valuable Diamond"), new Vector3(30, 0, 0), Quaternion.identity);
        Object.Instantiate(Resources.Load<GameObject>("Valuables/02 Small/Valuable Vase"), new Vector3(2, 0, 1), Quaternion.identity);
        Object.Instantiate(Resources.Load<GameObject>("Valuables/03 Medium/Valuable Clock"), new Vector3(10, 0, 10), Quaternion.identity);
        foreach (Vector3 position in new[] { new Vector3(20, 0, 20), new Vector3(-15, 0, 5), new Vector3(5, 2, -25) })
            new GameObject("Level Point").AddComponent<LevelPoint>().transform.position = position;
    }

    // As BepInEx does: the plug-in is added to a game object, which runs its Awake.
    public static Plugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    public static void StartLevel() => GameDirector.instance.gameStateStart();

    public static void Main()
    {
        BuildLevel();
        LoadPlugin();
        StartLevel();
        while (true)
        {
            PlayerController.instance.Update();
            PlayerController.instance.FixedUpdate();
            flashlight.Update();
            Thread.Sleep(100);
        }
    }
}
