/*
 * Uses Harmony patches on the game's player, health, director and flashlight code to apply short
 * timed effects to the local player and to carry mod commands over an existing stats RPC. The
 * static properties are the shared state: clientID identifies the local player, immune with
 * immuneEndTime and lightsoff with lightsoffStartTime form timers read and expired against
 * Time.realtimeSinceStartup. While immune, the local player's death is cancelled, incoming damage
 * is zeroed, and energy cannot drop below its value at the start of each Update. During a
 * lights-off window every flashlight is pushed into its outro instead of updating.
 */
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using ChatsRevenge.Utils;
using static ChatsRevenge.Utils.API;
namespace ChatsRevenge.Patches
{
    [HarmonyPatch(typeof(PlayerController))]
    class PlayerPatches
    {

        /// <summary>
        /// Cleared by Update_postfix once the realtime clock passes immuneEndTime; the death,
        /// damage and energy patches read it.
        /// </summary>
        public static bool immune {
            get;
            set;
        } = false;

        /// <summary>
        /// Local player's Steam ID, filled in by API.getLocalPlayerController; each patch compares
        /// against it so only the local player is affected.
        /// </summary>
        public static string clientID
        {
            get;
            set;
        } = "";

        public static float immuneDuration { get; set; } = 5.5f;
        /// <summary>
        /// An absolute point on the Time.realtimeSinceStartup clock, not a length.
        /// </summary>
        public static float immuneEndTime { get; set; }
        public static float teleportDuration { get; set; } = 5f;

        /// <summary>
        /// Energy snapshot taken in Update_prefix and used as a floor by FixedUpdate_postfix while
        /// immune.
        /// </summary>
        public static float overrideEnergy { get; set; } = 0f;

        public static bool lightsoff { get; set; } = false;

        public static float lightsoffDuration { get; set; } = 5.5f;
        /// <summary>
        /// Realtime stamp of when lights-off began; with a start of 100.0 and the default 5.5
        /// duration, flashlights stay suppressed until the clock passes 105.5.
        /// </summary>
        public static float lightsoffStartTime { get; set; }

        /// <summary>
        /// Mod messages arrive through this RPC with the function name in the player-name slot and
        /// the payload in the Steam ID slot; a false result from HandleRPC skips the game's own
        /// handler, so only unrecognised names reach it.
        /// </summary>
        [HarmonyPatch(typeof(PlayerAvatar), "AddToStatsManagerRPC")]
        [HarmonyPrefix]
        public static bool RPCTrigger(ref string _playerName, ref string _steamID)
        {
            Plugin.Instance.log("AddToStatsManagerRPC " + _playerName + " " + _steamID);
            return HandleRPC(_playerName, _steamID);

        }


        /// <summary>
        /// Runs after the game director's start state so the plugin can prepare for the new round.
        /// </summary>
        [HarmonyPatch(typeof(GameDirector), "gameStateStart")]
        [HarmonyPostfix]
        public static void gameStarted()
        {
            Plugin.Instance.preAction();

        }
        /// <summary>
        /// Returning false cancels the death entirely, but only for the local player while immune.
        /// </summary>
        [HarmonyPatch(typeof(PlayerAvatar), "PlayerDeath")]
        [HarmonyPrefix]
        private static bool PlayerDeath_Prefix(PlayerAvatar __instance)
        {

            var steamID = API.getSteamID(__instance);
            if (steamID == clientID)
                if (immune)
                    return false;
            return true;
        }

        /// <summary>
        /// Damage is zeroed by reference; the original Hurt still runs with that value.
        /// </summary>
        [HarmonyPatch(typeof(PlayerHealth), "Hurt")]
        [HarmonyPrefix]
        public static void Hurt_Prefix(PlayerHealth __instance, ref int damage)
        {
            if (__instance == null) return;
            var steamID = API.getSteamID(__instance);
            if (steamID == clientID)
                if (immune)
                    damage = 0;
        }

        /// <summary>
        /// Captures energy before the game's Update can spend it.
        /// </summary>
        [HarmonyPatch(typeof(PlayerController), "Update")]
        [HarmonyPrefix]
        private static void Update_prefix(PlayerController __instance)
        {
            if (!inGame())
                return;
            if (__instance == null) return;
            var steamID = getSteamID(__instance);
            if (steamID == clientID)
            {
                overrideEnergy = __instance.EnergyCurrent;
            }
        }
        /// <summary>
        /// Immunity expires here, checked once per frame on the local controller only.
        /// </summary>
        [HarmonyPatch(typeof(PlayerController), "Update")]
        [HarmonyPostfix]
        private static void Update_postfix(PlayerController __instance)
        {
            if (!inGame())
                return;
            if (__instance == null) return;
            var steamID = getSteamID(__instance);
            if (steamID == clientID)
            {
                float currentTime = Time.realtimeSinceStartup;
                if (currentTime > immuneEndTime)
                    immune = false;
            }
        }

        /// <summary>
        /// Restores energy only if it dropped: captured 80, drained to 75, set back to 80; gains
        /// are kept.
        /// </summary>
        [HarmonyPatch(typeof(PlayerController), "FixedUpdate")]
        [HarmonyPostfix]
        private static void FixedUpdate_postfix(PlayerController __instance)
        {
            if (!inGame())
                return;
            if (__instance == null) return;
            var steamID = getSteamID(__instance);
            if (steamID == clientID)
            {
                if(immune)
                    if (overrideEnergy > __instance.EnergyCurrent)
                        __instance.EnergyCurrent = overrideEnergy;
            }
        }

        /// <summary>
        /// While the window is active the original Update is skipped and the flashlight is sent to
        /// its outro each frame.
        /// </summary>
        [HarmonyPatch(typeof(FlashlightController), "Update")]
        [HarmonyPrefix]
        private static bool flashlight_update(FlashlightController __instance) {
            if (!lightsoff)
                return true;
            float currentTime = Time.realtimeSinceStartup;
            // Once elapsed time exceeds the duration the flag is cleared and this and later frames
            // run normally.
            if (currentTime -lightsoffStartTime > lightsoffDuration )
            {
                lightsoff = false;
            }
            else
            {
                API.InvokeMethod(__instance, "Outro");
                return false;
            }
            return true;
        }

    }

}
