// Stand-in for the host game's classes that the plug-in uses: the small state the game keeps for its players,
// level, valuables, items and shop, with what the game would show logged through Debug.Log.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    public float EnergyCurrent = 100;
    public float antiGravityTimer;

    void Awake() => instance = this;

    // The player sprints, which drains energy.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => EnergyCurrent = Math.Max(EnergyCurrent - 1, 0);

    // The host runs it ten times a second.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (antiGravityTimer > 0 && (antiGravityTimer -= 0.1f) <= 0)
            Debug.Log("Anti-gravity ended");
    }

    public void AntiGravity(float _timer)
    {
        antiGravityTimer = _timer;
        Debug.Log($"Anti-gravity for {_timer}s");
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView = new PhotonView();
    public PlayerHealth playerHealth;
    bool deadSet;
    string playerName;
    internal string steamID;

    // Makes a player as the game does when one joins the level.
    public static PlayerAvatar Create(string name, string steamID, int health, int maxHealth, Player owner, Vector3 position)
    {
        var avatar = new GameObject(name).AddComponent<PlayerAvatar>();
        avatar.playerName = name;
        avatar.steamID = steamID;
        avatar.photonView.Owner = owner;
        avatar.transform.position = position;
        avatar.playerHealth = avatar.gameObject.AddComponent<PlayerHealth>();
        avatar.playerHealth.playerAvatar = avatar;
        avatar.playerHealth.health = health;
        avatar.playerHealth.maxHealth = maxHealth;
        GameDirector.instance.PlayerList.Add(avatar);
        Debug.Log($"{name} ({steamID}) joined at {position} with {health}/{maxHealth} health");
        return avatar;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddToStatsManagerRPC(string _playerName, string _steamID)
    {
        StatsManager.instance.playerNames[_steamID] = _playerName;
        Debug.Log($"Stats: {_playerName} {_steamID}");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerDeath(int enemyIndex)
    {
        if (deadSet)
            return;
        deadSet = true;
        Debug.Log($"{playerName} died");
        if (PlayerController.instance.playerAvatarScript != this)
            return;
        SpectateCamera.instance = new SpectateCamera { player = GameDirector.instance.PlayerList.Find(player => !player.deadSet) };
        Debug.Log($"Spectating {SpectateCamera.instance.player?.playerName}");
    }

    public void Revive()
    {
        deadSet = false;
        playerHealth.health = Math.Max(playerHealth.health, 1);
        if (PlayerController.instance.playerAvatarScript == this)
            SpectateCamera.instance = null;
        Debug.Log($"{playerName} revived with {playerHealth.health} health");
    }

    public void Spawn(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
        Debug.Log($"{playerName} spawned at {position}");
    }
}

public class PlayerHealth : MonoBehaviour
{
    internal PlayerAvatar playerAvatar;
    internal int health, maxHealth;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hurt(int damage)
    {
        health = Math.Max(health - damage, 0);
        Debug.Log($"{playerAvatar.name} hurt by {damage}: {health}/{maxHealth} health");
        if (health == 0)
            playerAvatar.PlayerDeath(-1);
    }

    public void Heal(int healAmount)
    {
        health = Math.Min(health + healAmount, maxHealth);
        Debug.Log($"{playerAvatar.name} healed: {health}/{maxHealth} health");
    }
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public string levelName = "Lobby Menu";

    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void gameStateStart() => Debug.Log($"{levelName} started");
}

public class FlashlightController : MonoBehaviour
{
    public bool LightActive;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (LightActive)
            return;
        LightActive = true;
        Debug.Log("Flashlight on");
    }

    void Outro()
    {
        if (!LightActive)
            return;
        LightActive = false;
        Debug.Log("Flashlight off");
    }
}

public class SpectateCamera : MonoBehaviour
{
    public static SpectateCamera instance;
    internal PlayerAvatar player;
}

public class LevelPoint : MonoBehaviour { }

public class ValuableObject : MonoBehaviour
{
    public float dollarValueCurrent;
}

public class Item
{
    public string itemAssetName, itemName;
}

public class StatsManager
{
    public static StatsManager instance = new StatsManager();
    /// <summary>
    /// Holds only three items, while the game's dictionary lists every item it sells, so lootbox
    /// can pick from just these.
    /// </summary>
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>
    {
        ["Item Mine Explosive"] = new Item { itemAssetName = "Item Mine Explosive", itemName = "Explosive Mine" },
        ["Item Grenade Explosive"] = new Item { itemAssetName = "Item Grenade Explosive", itemName = "Explosive Grenade" },
        ["Item Health Pack"] = new Item { itemAssetName = "Item Health Pack", itemName = "Health Pack" },
    };
    public Dictionary<string, string> playerNames = new Dictionary<string, string>();
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    public float itemValueMultiplier = 1;

    void Awake() => instance = this;
}

public static class SemiFunc
{
    public static bool RunIsLobbyMenu() => GameDirector.instance.levelName == "Lobby Menu";
    public static bool RunIsLobby() => GameDirector.instance.levelName == "Lobby";
    public static bool RunIsRecording() => GameDirector.instance.levelName == "Recording";
    public static bool IsMasterClientOrSingleplayer() => PhotonNetwork.IsMasterClient || !PhotonNetwork.IsConnected;
    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;
    public static PlayerAvatar PlayerGetFromSteamID(string steamID) => GameDirector.instance.PlayerList.Find(player => player.steamID == steamID);
}
