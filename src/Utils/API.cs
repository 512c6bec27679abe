/*
 * Static helpers the mod uses to reach into the game and the network. ProcessInput parses a
 * semicolon-separated command and either calls a Plugin method locally or sends it to other
 * players through CallRPC, CallRPCOtherClients or CallRPCClient, which all ride on the game's
 * AddToStatsManagerRPC with function name and payload as its two strings; on the receiving side
 * the patch on that RPC hands them to HandleRPC, which finds the Plugin method by name.
 * getLocalPlayerController caches the local controller and avatar and sets PlayerPatches.clientID,
 * and the RPC, targeting and delay helpers depend on that cache. The rest wrap reflection on
 * private members, Steam ID lookups, spectate targeting and searches for valuables and resource
 * paths.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using ChatsRevenge.Patches;
namespace ChatsRevenge.Utils
{
    class API
    {
        /// <summary>
        /// Filled by getLocalPlayerController; the RPC senders and delayedFunctiom dereference
        /// these, so it must run first.
        /// </summary>
        public static PlayerController _localController { get; set; }
        public static PlayerAvatar _localAvatar { get; set; }

        /// <summary>
        /// The empty loop blocks the caller until the request is done, so the clip is returned
        /// synchronously from a local WAV path.
        /// </summary>
        public static AudioClip GetAudioFromFile(string audiopath)
        {

            using UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(audiopath, AudioType.WAV);
            request.SendWebRequest();

            // Wait for the request to complete
            while (!request.isDone) { }
            return DownloadHandlerAudioClip.GetContent( request );
        }
        /// <summary>
        /// Expects six ';'-separated fields: number, command, text, flag, float, integer. For
        /// "1;REPO_immunity;;true;0;10", Command is REPO_immunity and value is 10; fewer fields
        /// throw IndexOutOfRangeException and a non-numeric first or last field throws
        /// FormatException.
        /// </summary>
        public static void ProcessInput(string input)
        {
            string[] parts = input.Split(';');
            int Number = int.Parse(parts[0]);
            string Command = parts[1];
            string Text = parts[2];
            string BOOL = parts[3];
            string floatValue = parts[4];
            int value = int.Parse(parts[5]);
            bool status = true;
            Plugin.Instance.log(input);
            // Each command is tested with its own if, but Command holds one string so at most one
            // branch matches.
            if (Command == "REPO_immunity"){
                if (status)
                {
                    // The target is the spectated player when dead, otherwise the local player; a
                    // different target receives the integer as text and handles it on its own
                    // client.
                    PlayerAvatar targetAvatar = getTargetedPlayerAvatar();
                    if( targetAvatar != _localAvatar)
                    {
                        CallRPCClient(targetAvatar.photonView.Owner, "giveImmunityRPC", value.ToString());
                    }else
                        Plugin.Instance.giveImmunity(value);
                }
            }
            if (Command == "REPO_spawnMine")
            {
                if (status)
                    Plugin.Instance.spawnMine();
            }

            if (Command == "REPO_spawnGrenade")
            {
                if (status)
                    Plugin.Instance.spawnGrenade();
            }

            if (Command == "REPO_revive") {
                if (status)
                Plugin.Instance.revive();
            }

            if (Command == "REPO_reviveAll")
            {
                Plugin.Instance.reviveAll();
            }

            // A living player teleports themselves; a dead one sends the teleport to whoever they
            // are spectating.
            if (Command == "REPO_teleport")
            {
                if (!isDead(_localAvatar))
                    Plugin.Instance.teleportPlayer();
                else
                {
                    PlayerAvatar targetAvatar = getTargetedPlayerAvatar();
                    CallRPCClient(targetAvatar.photonView.Owner, "teleportPlayer", "");
                }
            }

            if (Command == "REPO_destroyexpensive")
            {
                Plugin.Instance.destroyMostValuedFountItem();
            }

            if (Command == "REPO_destroyClosest")
            {
                Plugin.Instance.destroyClosest();
            }

            // Same routing as teleport, forwarding the integer value as text.
            if (Command == "REPO_antiGravity") {
                if (!isDead(_localAvatar))
                    Plugin.Instance.antiGravity(value);
                else
                {
                    PlayerAvatar targetAvatar = getTargetedPlayerAvatar();
                    CallRPCClient(targetAvatar.photonView.Owner, "antiGravityRPC", value.ToString());
                }
            }

            if (Command == "REPO_heal")
            {
                Plugin.Instance.healPlayer();
            }

            // Heals locally first, then asks every other client to heal, since the broadcast
            // excludes the sender.
            if (Command == "REPO_healAll")
            {
                Plugin.Instance.healPlayer();
                API.CallRPCOtherClients("healRPC", "");
            }

            // The host applies the discount directly; a client must route it to the master, as
            // CallRPC does nothing on the master.
            if (Command == "REPO_discount")
            {
                if (isHost())
                   Plugin.Instance.discountRPC("");
                else
                {
                    API.CallRPC("discountRPC", "");
                }
            }

            if (Command == "REPO_lootbox")
            {
                Plugin.Instance.lootbox();
            }

            if (Command == "REPO_lightsOff")
            {
                Plugin.Instance.lightsOff();
            }

            if (Command == "REPO_gnomeInvestation")
            {
                Plugin.Instance.gnomeInvestation();
            }

            // A client targeting someone else forwards the whole raw input, which the target's
            // HandleRPC routes back into ProcessInput there.
            if (Command == "REPO_selfDestruct")
            {
                if (isHost())
                    Plugin.Instance.selfDestruct();
                else
                {
                    PlayerAvatar targetAvatar = getTargetedPlayerAvatar();
                    if (targetAvatar == _localAvatar)
                        Plugin.Instance.selfDestruct();
                    else
                        CallRPCClient(targetAvatar.photonView.Owner, "ProcessInput", input);
                }
            }

        }

        /// <summary>
        /// False until the plugin reports loaded and whenever the run is a lobby, lobby menu or
        /// recording.
        /// </summary>
        public static bool inGame()
        {
            // Any exception while asking Plugin.Instance is treated as not yet loaded instead of
            // propagating.
            try
            {
                if (!Plugin.Instance.pluginLoaded())
                {
                    Plugin.Instance.log("Plugin not initialized yet, waiting...");
                    return false;
                }
            }
            catch (Exception)
            {
                Debug.Log("Plugin not initialized yet, waiting...");
                return false;
            }


            if (!Plugin.Instance.pluginLoaded())
            {
                Debug.Log("Plugin not initialized yet, waiting...");
                return false;
            }

            if ( SemiFunc.RunIsLobbyMenu() || SemiFunc.RunIsLobby() || SemiFunc.RunIsRecording())
                return false;
            return true;
                
        }

        /// <summary>
        /// Sends only from a connected non-master client to the master; on the master or offline it
        /// does nothing.
        /// </summary>
        public static void CallRPC(string functionName, string data)
        {
            if(PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient)
            {
                _localAvatar.photonView.RPC("AddToStatsManagerRPC", RpcTarget.MasterClient, functionName, data);
            }
        }

        /// <summary>
        /// Reaches every other client; the sender is not included.
        /// </summary>
        public static void CallRPCOtherClients(string functionName, string data)
        {
            if (PhotonNetwork.IsConnected)
            {
                _localAvatar.photonView.RPC("AddToStatsManagerRPC", RpcTarget.Others, functionName, data);
            }
        }

        /// <summary>
        /// Skips sending when the target is the local player, so callers must run the local case
        /// themselves.
        /// </summary>
        public static void CallRPCClient(Photon.Realtime.Player target, string functionName, string data)
        {
            if (PhotonNetwork.IsConnected && target != _localAvatar.photonView.Owner)
            {
                _localAvatar.photonView.RPC("AddToStatsManagerRPC", target, functionName, data);
            }
        }

        /// <summary>
        /// Returns false when the message was handled, which suppresses the game's own stats
        /// handler; true means the name matched no Plugin method and the real RPC proceeds.
        /// </summary>
        public static bool HandleRPC(string functionName, string data)
        {
            if (functionName == "ProcessInput")
            {
                ProcessInput(data);
                return false;
            }
            else
            {
                // Any Plugin instance method, public or not, can be named, and it is invoked with
                // one string argument, so each RPC-callable method must take exactly one string.
                var method = GetMethod(typeof(Plugin), functionName);
                if (method != null)
                {
                    method.Invoke(Plugin.Instance, new object[] { data });
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Runs as a coroutine on the cached local controller, so that controller must exist and
        /// stay active until the delay ends.
        /// </summary>
        public static void delayedFunctiom<T>(T instance, string functionName, float delaySeconds, params object[] parameters)
        {
            Plugin.Instance.log("StartDelayedFunction");
            _localController.StartCoroutine(DelayedInvoke(instance, functionName, delaySeconds, parameters));
        }
        static IEnumerator DelayedInvoke<T>(T instance, string functionName, float delaySeconds, object[] parameters)
        {
            Plugin.Instance.log("DelayedInvoke");
            yield return new WaitForSeconds(delaySeconds);
            // Uses the runtime type of the instance, so methods of a derived type are found.
            System.Type type = instance.GetType();
            MethodInfo method = type.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (method != null)
            {
                method.Invoke(instance, parameters);
            }
            else
            {

                Plugin.Instance.logError($"Function '{functionName}' not found in {type.Name}.");
            }
        }

        /// <summary>
        /// Looks up non-public instance fields on the static type T and returns null with a warning
        /// when absent.
        /// </summary>
        public static object GetInternalField<T>(T instance, string fieldName)
        {
            FieldInfo field = typeof(T).GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null)
            {
                return field.GetValue(instance);
            }
            Debug.LogWarning($"Field '{fieldName}' not found in {typeof(T).Name}");
            return null;
        }

        /// <summary>
        /// Builds parameters with the local player as creator and the current server timestamp,
        /// then calls PUN's NetworkInstantiate overload that takes InstantiateParameters by
        /// reflection. Returns null outside a room or if the call throws.
        /// </summary>
        public static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            // Make sure that this is only called after the client joined/created a room!
            // This does not cache/set the parameters, but directly uses the current values.
            // Info: https://doc.photonengine.com/en-us/pun/v2/gameplay/instantiation#introducing_the_new_instantiation_api

            if (PhotonNetwork.CurrentRoom == null)
            {
                Debug.LogError("Can not Instantiate before the client joined/created a room.");
                return null;
            }

            var instantiateParams = new InstantiateParameters(
                prefabName,
                position,
                rotation,
                group,
                data,
                0,
                null,
                PhotonNetwork.LocalPlayer,
                PhotonNetwork.ServerTimestamp
            );

            try
            {
                return (GameObject)GetMethod(typeof(PhotonNetwork), "NetworkInstantiate", typeof(InstantiateParameters))
                                    .Invoke(null, new object[] { instantiateParams, true, false });
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
                return null;
            }
        }
        /// <summary>
        /// Picks the first method of that name having any parameter assignable to uniqueParamType;
        /// ToList()[0] throws when none match.
        /// </summary>
        public static MethodInfo GetMethod(System.Type type, string name, System.Type uniqueParamType)
        {
            return (from m in
                        (from x in type.GetRuntimeMethods()
                         where x.Name.Equals(name)
                         select new { r = x, o = x.GetParameters() })
                    where m.o.Any(p => uniqueParamType.IsAssignableFrom(p.ParameterType))
                    select m.r).ToList()[0];
        }
        /// <summary>
        /// Instance methods only; returns null when absent.
        /// </summary>
        public static MethodInfo GetMethod(System.Type type, string functionName)
        {
            return type.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        }
        /// <summary>
        /// Resolves on typeof(T), so the compile-time type of the argument decides which private
        /// methods are visible.
        /// </summary>
        public static void InvokeMethod<T>(T instance, string functionName, params object[] parameters)
        {

            var method = typeof(T).GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                method.Invoke(instance, parameters);
            }
            else
            {
                Debug.LogError("Function " + functionName + " not found!");
            }
        }

        /// <summary>
        /// Fields are tried before properties, static members included; a read-only property or
        /// unknown name throws ArgumentException.
        /// </summary>
        public static void SetFieldOrProperty(object target, string name, object value)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            var type = target.GetType();

            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }

            var prop = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (prop != null && prop.CanWrite)
            {
                prop.SetValue(target, value);
                return;
            }

            throw new ArgumentException($"Field or property '{name}' not found on type {type.FullName}");
        }
        public static object GetFieldOrProperty(object target, string name)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            var type = target.GetType();

            // Try fields first
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (field != null)
            {
                return field.GetValue(target);
            }

            // Then try properties
            var prop = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (prop != null && prop.CanRead)
            {
                return prop.GetValue(target);
            }

            throw new ArgumentException($"Field or property '{name}' not found on type {type.FullName}");
        }

        /// <summary>
        /// Compares case-insensitively against both the asset name and the display name, so either
        /// spelling selects the item.
        /// </summary>
        public static bool ItemMatches(Item item, string name)
        {
            return string.Equals(item.itemAssetName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.itemName, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any exception from the game's lookup yields an empty string.
        /// </summary>
        public static string getSteamID(PlayerAvatar avatar)
        {
            try
            {
                return SemiFunc.PlayerGetSteamID(avatar);
            }
            catch
            {
                return "";
            }
        }

        public static string getSteamID(PlayerController controller)
        {
            return getSteamID( controller.playerAvatarScript );
        }

        /// <summary>
        /// The avatar is held in a private field, so it is read through reflection; if the field
        /// cannot be found the result stays empty.
        /// </summary>
        public static string getSteamID(PlayerHealth health)
        {
            var field = typeof(PlayerHealth).GetField("playerAvatar", BindingFlags.NonPublic | BindingFlags.Instance);
            string _steamID = "";
            if (field != null)
            {
                PlayerAvatar avatar = (PlayerAvatar)field.GetValue(health);
                _steamID = getSteamID(avatar);
            }
            return _steamID;
        }

        /// <summary>
        /// Refreshes both cached references and clientID; any exception, such as no controller
        /// instance yet, returns null.
        /// </summary>
        public static PlayerController getLocalPlayerController()
        {
            try
            {
                _localController = PlayerController.instance;
                _localAvatar = _localController.playerAvatarScript;
                PlayerPatches.clientID = getSteamID(_localAvatar);
                return _localController;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The avatar must have a deadSet field; the unboxing cast throws if the lookup returns
        /// null.
        /// </summary>
        public static bool isDead(PlayerAvatar avatar)
        {
            return (bool)GetInternalField(avatar, "deadSet");
        }

        /// <summary>
        /// Lazily fills the cache, then returns the local player's Steam ID, or when dead the
        /// spectated player's, falling back to self if the camera has none.
        /// </summary>
        public static string getTargetedPlayer()
        {
            if (_localController == null)
                getLocalPlayerController();
            var avatar = _localAvatar;
            if (isDead(_localAvatar))
            {
                if (SpectateCamera.instance)
                {
                    avatar = (PlayerAvatar)GetInternalField(SpectateCamera.instance, "player");
                    if (avatar == null)
                    {
                        avatar = _localAvatar;
                    }
                }
            }

            var _playerName = (string)GetInternalField(avatar, "playerName");
            var _steamID =  getSteamID(avatar);
            Plugin.Instance.log($"Spectating {_playerName} {_steamID}");
            return _steamID;
        }

        /// <summary>
        /// Round-trips through the Steam ID to turn the targeted player into an avatar.
        /// </summary>
        public static PlayerAvatar getTargetedPlayerAvatar()
        {
            var _steamID = getTargetedPlayer();
            return getPlayerAvatar(_steamID);
        }

        public static PlayerAvatar getPlayerAvatar(string steamid)
        {
            return SemiFunc.PlayerGetFromSteamID(steamid);
        }

        public static bool isHost()
        {
            return SemiFunc.IsMasterClientOrSingleplayer();
        }

        /// <summary>
        /// Collects objects tagged as grabbable that carry a ValuableObject on themselves or any
        /// child; returns an empty list when none exist.
        /// </summary>
        public static List<GameObject> GetValuableItmes()
        {
            GameObject[] physGrabObjects = GameObject.FindGameObjectsWithTag("Phys Grab Object");
            List<GameObject> valuablesInLevel = new List<GameObject>();
            if (physGrabObjects == null || physGrabObjects.Length == 0)
            {
                Plugin.Instance.log("Unable to locate items");
            }
            else
            {
                foreach (GameObject item in physGrabObjects)
                {

                    // Try to get the ValuableObject component directly
                    if (item.GetComponent<ValuableObject>() != null)
                    {
                        valuablesInLevel.Add(item);
                    }
                    // If not found, search in the children
                    else if (item.GetComponentInChildren<ValuableObject>() != null)
                    {
                        valuablesInLevel.Add(item);
                    }
                }
            }
            return valuablesInLevel;
        }

        /// <summary>
        /// Tries every prefix under every base, 11 bases by 4 prefixes giving 44 paths in order, so
        /// "X" is first tried as "Items/X" then "Items/Item X"; the first path that loads wins.
        /// </summary>
        public static string getItemPath(string searchName)
        {
            string[] bases = new string[] {
                    "Items/",
                    "Items/Items/",
                    "Items/Removed Items/",
                    "Valuables/",
                    "Valuables/01 Tiny/",
                    "Valuables/02 Small/",
                    "Valuables/03 Medium/",
                    "Valuables/04 Big/",
                    "Valuables/05 Wide/",
                    "Valuables/06 Tall/",
                    "Valuables/07 Very Tall/"
            };

            string[] prefixes = new string[] {
                    "",                    // (no prefix)
                    "Item ",
                    "Valuable ",
                    "Enemy Valuable - "
            };


            // Try candidate names built from every base and prefix.


            foreach (var basePath in bases)
            {
                foreach (var prefix in prefixes)
                {
                    string candidate = basePath + prefix + searchName;
                    GameObject obj = Resources.Load<GameObject>(candidate);
                    if (obj != null)
                    {
                        return candidate;
                    }
                }
            }

            // Empty string signals that no candidate path loaded.
            return "";
        }
    }
}
