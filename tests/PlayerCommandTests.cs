/*
 * Sends each chat command through LevelTest's Send on a fresh level, where the streamer has 40 of
 * 100 health and the teammate has 100 of 100. Each test then checks health, death, position,
 * timers or the console output. A logged RPC line shows a command passed to another client instead
 * of being run here.
 */
using System.Linq;
using ChatsRevenge.Patches;
using ChatsRevenge.Utils;
using UnityEngine;
using Xunit;

public class PlayerCommandTests : LevelTest
{
    PlayerController controller => PlayerController.instance;

    [Fact]
    public void ImmunityKeepsTheStreamerAlive()
    {
        Send("REPO_immunity", 10);
        streamer.playerHealth.Hurt(30);
        Send("REPO_selfDestruct");
        // Immunity stops both the Hurt(30) and the self-destruct, so the streamer keeps 40 and
        // stays alive.
        Assert.Equal(40, Health(streamer));
        Assert.False(API.isDead(streamer));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SelfDestructKillsTheStreamer(bool host)
    {
        // The test runs once as host and once as a plain client, and the streamer dies in both
        // cases.
        Photon.Pun.PhotonNetwork.IsMasterClient = host;
        Send("REPO_selfDestruct");
        Assert.True(API.isDead(streamer));
    }

    [Fact]
    public void HealHealsTheStreamer()
    {
        Send("REPO_heal");
        // Health goes from 40 to the maximum of 100.
        Assert.Equal(100, Health(streamer));
    }

    [Fact]
    public void HealAllAlsoHealsTheOthers()
    {
        Send("REPO_healAll");
        Assert.Equal(100, Health(streamer));
        // The other players are reached by the logged RPC line with target Others and healRPC as
        // its first argument.
        Assert.Contains("RPC AddToStatsManagerRPC to Others: healRPC", output.ToString());
    }

    [Fact]
    public void ReviveRevivesTheStreamer()
    {
        streamer.PlayerDeath(-1);
        Send("REPO_revive");
        Assert.False(API.isDead(streamer));
    }

    [Fact]
    public void ReviveAllRevivesEveryone()
    {
        streamer.PlayerDeath(-1);
        teammate.PlayerDeath(-1);
        Send("REPO_reviveAll");
        Assert.False(API.isDead(streamer));
        Assert.False(API.isDead(teammate));
    }

    [Fact]
    public void TeleportMovesTheStreamerToALevelPoint()
    {
        Send("REPO_teleport");
        // After the teleport, the position must equal one of the three level points.
        Assert.Contains(streamer.transform.position, Object.FindObjectsOfType<LevelPoint>().Select(point => point.transform.position));
    }

    [Fact]
    public void AntiGravityForItsSeconds()
    {
        Send("REPO_antiGravity", 7);
        Assert.Equal(7, controller.antiGravityTimer);
    }

    [Fact]
    public void LightsOffTurnsTheFlashlightOff()
    {
        // This first Update switches the light on, so the final assert shows lights-off switching
        // it off.
        Host.flashlight.Update();
        Send("REPO_lightsOff");
        Host.flashlight.Update();
        Assert.False(Host.flashlight.LightActive);
    }

    [Fact]
    public void ImmunityEndsAfterItsTime()
    {
        Send("REPO_immunity", 10);
        // Moving the end one second into the past lets the next Update end immunity. Hurt(10) then
        // takes 40 down to 30.
        PlayerPatches.immuneEndTime = Time.realtimeSinceStartup - 1;
        controller.Update();
        streamer.playerHealth.Hurt(10);
        Assert.Equal(30, Health(streamer));
    }

    [Fact]
    public void ImmunityLeavesOtherPlayersDamage()
    {
        Send("REPO_immunity", 10);
        teammate.playerHealth.Hurt(30);
        // Only the streamer is protected, so the teammate goes from 100 to 70.
        Assert.Equal(70, Health(teammate));
    }

    [Fact]
    public void EnergyIsKeptOnlyWhileImmune()
    {
        Send("REPO_immunity", 10);
        controller.Update();
        controller.FixedUpdate();
        // While the streamer is immune, the drain is undone and energy stays at 100. After
        // immunity is cleared, one Update takes it to 99.
        Assert.Equal(100, controller.EnergyCurrent);
        PlayerPatches.immune = false;
        controller.Update();
        controller.FixedUpdate();
        Assert.Equal(99, controller.EnergyCurrent);
    }

    [Fact]
    public void FlashlightWorksAgainAfterLightsOff()
    {
        Send("REPO_lightsOff");
        // Shifting the start back by the duration plus one puts the end of lights-off a second in
        // the past.
        PlayerPatches.lightsoffStartTime -= PlayerPatches.lightsoffDuration + 1;
        Host.flashlight.Update();
        Assert.True(Host.flashlight.LightActive);
    }

    [Fact]
    public void ReviveOfALivingStreamerChangesNothing()
    {
        Send("REPO_revive");
        // Reviving a living streamer leaves 40 health and only logs the message.
        Assert.Equal(40, Health(streamer));
        Assert.Contains("The streamer is alive", output.ToString());
    }

    [Fact]
    public void WhileDeadTeleportAntiGravityAndImmunityGoToTheSpectatedPlayer()
    {
        streamer.PlayerDeath(-1);
        Send("REPO_teleport");
        Send("REPO_antiGravity", 5);
        Send("REPO_immunity", 10);
        // Because the streamer is dead, all three commands go as RPCs to the spectated teammate,
        // #2.
        Assert.Contains("RPC AddToStatsManagerRPC to #2 Teammate: teleportPlayer", output.ToString());
        Assert.Contains("RPC AddToStatsManagerRPC to #2 Teammate: antiGravityRPC, 5", output.ToString());
        Assert.Contains("RPC AddToStatsManagerRPC to #2 Teammate: giveImmunityRPC, 10", output.ToString());
        // The anti-gravity went to the teammate, so the local timer stays at 0.
        Assert.Equal(0, controller.antiGravityTimer);
    }
}
