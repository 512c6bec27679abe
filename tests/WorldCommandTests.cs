/*
 * Checks the world-changing chat commands: spawning explosives, loot and gnomes, destroying
 * valuables, and the shop discount. It also covers how they behave outside a network room, on a
 * non-host client, and when run by other players through RPCs. Each test sends a command through
 * the level fixture, then inspects the spawned objects, the remaining valuables, the shop state or
 * the captured log.
 */
using System.Collections.Generic;
using System.Linq;
using ChatsRevenge.Patches;
using ChatsRevenge.Utils;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class WorldCommandTests : LevelTest
{
    /// <summary>
    /// Names of the valuables still in the level, used to tell which ones a destroy command
    /// removed.
    /// </summary>
    static string[] Valuables() => API.GetValuableItmes().Select(valuable => valuable.name).ToArray();

    [Theory]
    [InlineData("REPO_spawnMine", "Item Mine Explosive(Clone)")]
    [InlineData("REPO_spawnGrenade", "Item Grenade Explosive(Clone)")]
    public void SpawnsTheExplosiveAtTheStreamer(string command, string spawned)
    {
        streamer.transform.position = new Vector3(4, 0, 2);
        Send(command);
        GameObject explosive = Assert.Single(Spawned("Phys Grab Object"));
        Assert.Equal(spawned, explosive.name);
        Assert.Equal(new Vector3(4, 0, 2), explosive.transform.position);
    }

    [Fact]
    public void LootboxSpawnsAnItemOfTheGame()
    {
        Send("REPO_lootbox");
        string item = Assert.Single(Spawned("Phys Grab Object")).name;
        Assert.Contains(item.Replace("(Clone)", ""), StatsManager.instance.itemDictionary.Keys);
    }

    [Fact]
    public void GnomesSpawnAroundTheTargetedPlayer()
    {
        // With the streamer dead, the command targets the teammate, so all five gnomes must land
        // within 4.5 units of the teammate.
        streamer.PlayerDeath(-1);
        Send("REPO_gnomeInvestation");
        GameObject[] gnomes = Spawned("Enemy");
        Assert.Equal(5, gnomes.Length);
        Assert.All(gnomes, gnome => Assert.InRange(Vector3.Distance(gnome.transform.position, teammate.transform.position), 0, 4.5f));
    }

    [Fact]
    public void DestroysTheMostValuable()
    {
        // Only the vase and the clock may remain, in this order, once the most valuable item is
        // gone.
        Send("REPO_destroyexpensive");
        Assert.Equal(new[] { "Valuable Vase(Clone)", "Valuable Clock(Clone)" }, Valuables());
    }

    [Fact]
    public void DestroysTheClosestToTheTargetedPlayer()
    {
        // The first call removes the valuable closest to the living streamer. After the streamer
        // dies, the second call removes the one closest to the teammate, leaving only the diamond.
        Send("REPO_destroyClosest");
        streamer.PlayerDeath(-1);
        Send("REPO_destroyClosest");
        Assert.Equal(new[] { "Valuable Diamond(Clone)" }, Valuables());
    }

    [Fact]
    public void DiscountHalvesThePrices()
    {
        Send("REPO_discount");
        Assert.Equal(0.5f, ShopManager.instance.itemValueMultiplier);
    }

    [Fact]
    public void AnItemWithoutResourcesPathSpawnsNothing()
    {
        Dictionary<string, Item> items = StatsManager.instance.itemDictionary;
        // The dictionary is swapped for a single item with no Resources path. It is restored in
        // finally so that later code sees the real items even if the command throws.
        StatsManager.instance.itemDictionary = new Dictionary<string, Item> { ["Item Missing"] = new Item { itemAssetName = "Item Missing" } };
        try { Send("REPO_lootbox"); }
        finally { StatsManager.instance.itemDictionary = items; }
        Assert.Empty(Spawned("Phys Grab Object"));
        Assert.Contains("No Resources path for Item Missing", output.ToString());
    }

    [Fact]
    public void DestroyingWithNoValuablesOnlyLogs()
    {
        foreach (GameObject valuable in API.GetValuableItmes())
            Object.Destroy(valuable);
        Send("REPO_destroyexpensive");
        Send("REPO_destroyClosest");
        // Splitting on the message yields one more piece than the number of occurrences, so two
        // messages give three pieces and the count 2.
        Assert.Equal(2, output.ToString().Split("No valuables to destroy").Length - 1);
    }

    [Fact]
    public void SpawnsOverTheNetworkOnlyInARoom()
    {
        Send("REPO_spawnMine");
        // The first mine is created through PhotonNetwork, which logs one line. With no room, the
        // second mine is still spawned, but it produces no such line.
        PhotonNetwork.CurrentRoom = null;
        Send("REPO_spawnMine");
        Assert.Equal(2, Spawned("Phys Grab Object").Length);
        Assert.Single(output.ToString().Split('\n'), line => line.StartsWith("PhotonNetwork: #1 Streamer instantiates Items/Item Mine Explosive"));
    }

    [Fact]
    public void AClientsDiscountGoesToTheHost()
    {
        // On a non-host client the multiplier stays at 1, and the discount is sent to the master
        // client as an RPC.
        PhotonNetwork.IsMasterClient = false;
        Send("REPO_discount");
        Assert.Equal(1, ShopManager.instance.itemValueMultiplier);
        Assert.Contains("RPC AddToStatsManagerRPC to MasterClient: discountRPC", output.ToString());
    }

    [Fact]
    public void RpcsFromOtherPlayersRunThePluginOrTheGame()
    {
        // RPC names the plugin handles run its code, here granting immunity and processing a chat
        // packet, and record no player name.
        teammate.AddToStatsManagerRPC("giveImmunityRPC", "10");
        teammate.AddToStatsManagerRPC("ProcessInput", "1;REPO_heal;viewer;False;0;0");
        Assert.True(PlayerPatches.immune);
        Assert.Equal(100, Health(streamer));
        Assert.Empty(StatsManager.instance.playerNames);

        // An RPC name that is not handled is stored as a player name under its argument.
        teammate.AddToStatsManagerRPC("Teammate", "76561190000000002");
        Assert.Equal("Teammate", StatsManager.instance.playerNames["76561190000000002"]);
    }
}
