/*
 * Runs as a BepInEx plug-in and carries out the chat commands inside the game. Awake records the
 * instance, applies the Harmony patches, hands the plug-in to the socket and starts it, and only
 * then marks itself loaded. Each command acts on the avatar that API gives (local or targeted), or
 * sets static flags and times in PlayerPatches against Time.realtimeSinceStartup. giveImmunityRPC
 * and antiGravityRPC parse their string and forward it, while healRPC and discountRPC ignore
 * theirs. Spawns go through Photon inside a room and through Resources outside one, and destroys
 * remove the valuable that ranks first under a given key.
 */
using System.Linq;
using BepInEx;
using ChatsRevenge.Patches;
using ChatsRevenge.Utils;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace ChatsRevenge
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID also names the Harmony instance in Awake, so the patches are applied under this
        /// id.
        /// </summary>
        const string PluginGUID = "chatsrevenge", PluginName = "ChatsRevenge", PluginVersion = "1.0.0";

        /// <summary>
        /// Set in Awake, so it is null until the loader has added the component.
        /// </summary>
        public static Plugin Instance { get; private set; }
        public string version = PluginVersion;
        /// <summary>
        /// Set as the last step of Awake, so if patching or the socket start throws, pluginLoaded
        /// keeps reporting false.
        /// </summary>
        bool loaded;

        private void Awake()
        {
            Instance = this;
            // PatchAll applies every Harmony patch class in this assembly.
            new Harmony(PluginGUID).PatchAll();
            // The plug-in is handed over before start, so anything the socket does once started
            // already has it.
            pythonSocket.plugin = this;
            pythonSocket.Instance.start();
            loaded = true;
            log($"{PluginName} {version} loaded");
        }

        private void OnDestroy()
        {
            pythonSocket.Instance.OnDestroy();
        }

        public void log(string message) => Logger.LogInfo(message);

        public void logError(string message) => Logger.LogError(message);

        public bool pluginLoaded() => loaded;

        public void preAction()
        {
            // Called only for its effect: the return value is dropped, and the log then shows
            // PlayerPatches.clientID.
            API.getLocalPlayerController();
            log($"Local player {PlayerPatches.clientID}");
        }

        public void giveImmunity(int seconds)
        {
            PlayerPatches.immune = true;
            // Stored as an absolute time. For example, at 12.5 s since start and 10 seconds, the
            // end is 22.5.
            PlayerPatches.immuneEndTime = Time.realtimeSinceStartup + seconds;
            log($"Immune for {seconds}s");
        }

        /// <summary>
        /// int.Parse throws a FormatException on text that is not a whole number, such as an empty
        /// string. "10" gives ten seconds.
        /// </summary>
        public void giveImmunityRPC(string data) => giveImmunity(int.Parse(data));

        public void healPlayer()
        {
            PlayerHealth health = API._localAvatar.playerHealth;
            // maxHealth is read by reflection and used as the heal amount, so an avatar at 40 of
            // 100 is healed by 100.
            health.Heal((int)API.GetInternalField(health, "maxHealth"));
        }

        public void healRPC(string data) => healPlayer();

        public void revive()
        {
            // Only a dead avatar is revived; a living one is left as it is and the case is logged.
            if (API.isDead(API._localAvatar))
                API._localAvatar.Revive();
            else
                log("The streamer is alive");
        }

        public void reviveAll()
        {
            // Only players that API.isDead reports as dead are revived; living ones are not
            // touched.
            foreach (PlayerAvatar player in GameDirector.instance.PlayerList.Where(API.isDead))
                player.Revive();
        }

        public void teleportPlayer(string data = "")
        {
            LevelPoint[] points = FindObjectsOfType<LevelPoint>();
            // The int Range excludes its upper bound, so any index from 0 to Length - 1 can be
            // picked. data is not used.
            Transform point = points[Random.Range(0, points.Length)].transform;
            API._localAvatar.Spawn(point.position, point.rotation);
        }

        /// <summary>
        /// The whole seconds go to the game as its float timer.
        /// </summary>
        public void antiGravity(int seconds) => PlayerController.instance.AntiGravity(seconds);

        public void antiGravityRPC(string data) => antiGravity(int.Parse(data));

        public void lightsOff()
        {
            PlayerPatches.lightsoff = true;
            // Only the start is stored. The end is this time plus PlayerPatches.lightsoffDuration,
            // and it is checked elsewhere.
            PlayerPatches.lightsoffStartTime = Time.realtimeSinceStartup;
            log($"Lights off for {PlayerPatches.lightsoffDuration}s");
        }

        /// <summary>
        /// The targeted avatar dies with -1 as the enemy index.
        /// </summary>
        public void selfDestruct() => API.getTargetedPlayerAvatar().PlayerDeath(-1);

        public void discountRPC(string data)
        {
            // Each call halves the multiplier again: 1, then 0.5, then 0.25. data is not used.
            ShopManager.instance.itemValueMultiplier /= 2;
            log($"Shop prices now x{ShopManager.instance.itemValueMultiplier}");
        }

        public void spawnMine() => spawnItem("Mine Explosive");

        public void spawnGrenade() => spawnItem("Grenade Explosive");

        public void lootbox()
        {
            Item[] items = StatsManager.instance.itemDictionary.Values.ToArray();
            // Picks one entry of the whole item dictionary at random and spawns it by its asset
            // name.
            spawnItem(items[Random.Range(0, items.Length)].itemAssetName);
        }

        public void gnomeInvestation()
        {
            Vector3 position = targetPosition();
            // Five gnomes, each offset by -3 to 3 on x and z (Range(-3, 4) excludes 4) and 0 on y,
            // so two can land on the same spot.
            for (int i = 0; i < 5; i++)
                spawn("Enemies/Enemy - Gnome", position + new Vector3(Random.Range(-3, 4), 0, Random.Range(-3, 4)));
        }

        public void destroyMostValuedFountItem() =>
            destroyValuable(valuable => -valuable.GetComponentInChildren<ValuableObject>().dollarValueCurrent);

        public void destroyClosest()
        {
            Vector3 position = targetPosition();
            // The nearest valuable is the one with the smallest straight-line distance to the
            // targeted avatar.
            destroyValuable(valuable => Vector3.Distance(valuable.transform.position, position));
        }

        private void destroyValuable(System.Func<GameObject, float> rank)
        {
            // OrderBy is stable, so ties keep the order that API.GetValuableItmes returns. An
            // empty sequence gives null.
            GameObject valuable = API.GetValuableItmes().OrderBy(rank).FirstOrDefault();
            if (valuable == null)
            {
                log("No valuables to destroy");
                return;
            }
            log($"Destroying {valuable.name}");
            Destroy(valuable);
        }

        private Vector3 targetPosition() => API.getTargetedPlayerAvatar().transform.position;

        private void spawnItem(string name)
        {
            string path = API.getItemPath(name);
            // An empty path means API found no Resources path for the name, so nothing is spawned.
            if (path == "")
                logError($"No Resources path for {name}");
            else
                spawn(path, targetPosition());
        }

        private void spawn(string path, Vector3 position)
        {
            // Inside a room the object is made through the network so that the room has it too;
            // outside one it is loaded and instantiated only here.
            if (PhotonNetwork.CurrentRoom != null)
                API.NetworkInstantiate(path, position, Quaternion.identity);
            else
                Instantiate(Resources.Load<GameObject>(path), position, Quaternion.identity);
            log($"Spawned {path} at {position}");
        }
    }
}
