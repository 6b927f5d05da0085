/*
 * Tests the meltdown reactor override end to end: each test writes a ReactorOverrideData file,
 * loads it, builds a StandInLevel and enters it through Enter. It then drives HUD frames, terminal
 * lines or replicated state and checks the reactor, terminals, lights and logs. Enter keeps the
 * last level in a static field and destroys its MeltdownReactor before the next build, so one test
 * can enter several levels in turn.
 */
using GameData;
using GTFO.API;
using LevelGeneration;
using MeltdownReactor.Example;
using MeltdownReactor.ReactorData;
using UnityEngine;

namespace MeltdownReactor.Tests;

public class ReactorTests
{
    /// <summary>
    /// Overrides with this ID match the level's objective; Id + 1 matches none, which is how the
    /// tests check that nothing is attached.
    /// </summary>
    private const uint Id = StandInLevel.ObjectiveID;

    /// <summary>
    /// Shared across tests so Enter can destroy the component left by whichever level was built
    /// last.
    /// </summary>
    private static StandInLevel? s_level;

    /// <summary>The loader loads the override file, the game builds the level and the players enter it.</summary>
    private static StandInLevel Enter(ReactorOverrideData data, Action<StandInLevel>? beforeEntry = null)
    {
        // The game destroys the previous level's objects.
        if (s_level != null && Component(s_level) is { } previous) UnityEngine.Object.Destroy(previous);
        // The file is written before Load and the level is built after it, so OnBuildDone sees the
        // override that was just loaded.
        Host.Write(Path.Combine(Host.NewFolder(), "reactor.json"), data);
        Host.Load();
        s_level = new StandInLevel();
        s_level.Reactor.OnBuildDone();
        // Runs between build and entry, so a test can change level state that the drop logic
        // reads, as the objective type change below does.
        beforeEntry?.Invoke(s_level);
        // The game state is set to InLevel before the enter-level event is raised.
        GameStateManager.CurrentStateName = eGameStateName.InLevel;
        LevelAPI.InvokeEnterLevel();
        return s_level;
    }

    /// <summary>
    /// Returns null when the build attached no component, which the non-matching ID case relies on.
    /// </summary>
    private static MeltdownReactor? Component(StandInLevel level) => level.Reactor.GetComponent<MeltdownReactor>();

    [Fact]
    public void BuildAttachesTheComponentOnlyToOverriddenObjectives()
    {
        var level = Enter(new() { ObjectiveDataID = Id });
        // The component is chained to the same reactor object it sits on.
        Assert.Same(level.Reactor, Component(level)!.ChainedReactor);
        Assert.Null(Component(Enter(new() { ObjectiveDataID = Id + 1 })));
    }

    [Fact]
    public void DropStartsTheReactorAndDisablesOtherObjectives()
    {
        var level = Enter(new() { ObjectiveDataID = Id, StartupOnDrop = true });
        // With StartupOnDrop, entry alone moves the reactor into its intro at wave 1 and hides the
        // startup command.
        Assert.Equal((eReactorStatus.Startup_intro, 1), (level.Reactor.m_currentState.status, level.Reactor.m_currentWaveCount));
        Assert.Contains(TERM_Command.ReactorStartup, level.Reactor.m_terminal.m_hiddenCommands);

        // Changing the objective type before entry leaves the component disabled and the reactor
        // idle, even with StartupOnDrop set.
        level = Enter(new() { ObjectiveDataID = Id, StartupOnDrop = true }, l => l.Objective.Type = eWardenObjectiveType.GatherSmallItems);
        Assert.False(Component(level)!.enabled);
        Assert.Equal(eReactorStatus.Inactive_Idle, level.Reactor.m_currentState.status);
    }

    [Fact]
    public void VerifyZoneOverrideMovesTheLogAndSkipsBadOverrides()
    {
        var zone3 = new TargetZoneData { LocalIndex = eLocalZoneIndex.Zone_3 };
        // WaveIndex is zero-based, so 1 is wave 2 and its log is REACTOR_WAVE2.LOG, while 9 is
        // past the last wave and is only logged.
        var level = Enter(new() { ObjectiveDataID = Id, VerifyZoneOverrides = [new() { WaveIndex = 9, TargetZone = zone3 }, new() { WaveIndex = 1, TargetZone = zone3 }] });
        // Seed 7 over the two terminals of zone 3 picks the second one, TERMINAL_131.
        Assert.NotNull(level.Terminals[7].GetLocalLog("REACTOR_WAVE2.LOG"));
        // Terminal 4 is no longer given the wave 2 log once it has moved.
        Assert.Null(level.Terminals[4].GetLocalLog("REACTOR_WAVE2.LOG"));
        Assert.Equal("TERMINAL_131", level.Objective.ReactorWaves[1].VerificationTerminalSerial);
        Assert.Contains("MeltdownReactor >> VerifyZoneOverrides: Invalid Wave Index 9", Host.Log);
    }

    [Fact]
    public void WaitingWavesShowMeltdownInfiniteAndVanillaHudText()
    {
        var level = Enter(new() { ObjectiveDataID = Id, MeltdownWaveIndices = [1], InfiniteWaveIndices = [2] });
        // Wave index 2 is infinite, so no verification log is placed for wave 3.
        Assert.Null(level.Terminals[6].GetLocalLog("REACTOR_WAVE3.LOG"));

        // Frame takes the one-based wave count, so count 2 is meltdown index 1 and prompts
        // REACTOR_COOLDOWN on its terminal.
        Assert.Equal("WAVE 2/4: confirm cooling with REACTOR_COOLDOWN on <color=orange>TERMINAL_120</color>", level.Frame(eReactorStatus.Startup_waitForVerify, 2));
        Assert.True(level.Reactor.m_guiPrintTimer);
        Assert.Equal("WAVE 3/4: the reactor will not settle, hold out", level.Frame(eReactorStatus.Startup_waitForVerify, 3));
        Assert.Equal("WAVE 4/4: verify with code <color=orange>HEAT-51</color>", level.Frame(eReactorStatus.Startup_waitForVerify, 4));
        // Vanilla wave 4 shows the code prompt, and the GUI print timer is off again.
        Assert.False(level.Reactor.m_guiPrintTimer);
    }

    [Fact]
    public void IntroFramesColourOnlyThePropLightsAtMostEveryPointFifteenSeconds()
    {
        var level = Enter(new() { ObjectiveDataID = Id });
        var low = ColorExt.Hex("#23E4F2") * 2.5f;
        var high = ColorExt.Hex("#F63838") * 12.0f;

        // The third argument is the intro progress; 0.5 gives the midpoint between the low and
        // high colours.
        level.Frame(eReactorStatus.Startup_intro, 1, 0.5f);
        Assert.Equal(Color.Lerp(low, high, 0.5f), level.Lights[0].m_color);
        // Light 2 is left uncoloured.
        Assert.Equal(default, level.Lights[2].m_color);
        // No clock time has passed, so this frame at 1 is skipped and light 1 keeps the 0.5 colour
        // from the first frame.
        level.Frame(eReactorStatus.Startup_intro, 1, 1f);
        Assert.Equal(Color.Lerp(low, high, 0.5f), level.Lights[1].m_color);
        // Advancing 0.2 s passes the 0.15 s limit, so the next frame applies progress 1 and gives
        // the full high colour.
        Clock.Time += 0.2f;
        level.Frame(eReactorStatus.Startup_intro, 1, 1f);
        Assert.Equal(Color.Lerp(low, high, 1f), level.Lights[1].m_color);
    }

    [Fact]
    public void ReactorTerminalPasswordIsFixedOrGeneratedIntoKeyLogs()
    {
        var level = Enter(new() { ObjectiveDataID = Id, ReactorTerminal = new() { TerminalPassword = new() { PasswordProtected = true, Password = "open sesame" } } });
        // A fixed password is used unchanged.
        Assert.Equal("open sesame", level.Reactor.m_terminal.m_password);

        var generated = new TerminalPasswordData
        {
            PasswordProtected = true, GeneratePassword = true, PasswordPartCount = 2, ShowPasswordPartPositions = true,
            TerminalZoneSelectionDatas = [[new() { LocalIndex = eLocalZoneIndex.Zone_0 }], [new() { LocalIndex = eLocalZoneIndex.Zone_2, TerminalIndex = 1 }]]
        };
        level = Enter(new() { ObjectiveDataID = Id, ReactorTerminal = new() { TerminalPassword = generated } });
        var password = level.Reactor.m_terminal.m_password!;
        // Each of the two parts is one half with dashes in the other half's place; for an
        // 8-character password, half is 4, giving four characters and four dashes in the first log
        // and the reverse in the second.
        var half = password.Length / 2;
        Assert.Equal("Password part: " + password[..half] + new string('-', half), level.Terminals[0].GetLocalLog("KEY01_199.LOG")!.FileContent.UntranslatedText);
        Assert.Equal("Password part: " + new string('-', half) + password[half..], level.Terminals[5].GetLocalLog("KEY02_199.LOG")!.FileContent.UntranslatedText);
        // The hint lists each key-log terminal with its zone, in part order.
        Assert.EndsWith("TERMINAL_100 in ZONE_50, TERMINAL_121 in ZONE_52.", level.Reactor.m_terminal.m_passwordHints[1]);
    }

    [Fact]
    public void ReactorCooldownAnswersNotReadyWrongTerminalAndCorrect()
    {
        var level = Enter(new() { ObjectiveDataID = Id, MeltdownWaveIndices = [1, 2] });
        // With waves 2 and 3 as meltdown waves, terminals 4 and 6 are their cooling terminals and
        // get no verification log.
        LG_ComputerTerminal wave2 = level.Terminals[4], wave3 = level.Terminals[6];
        Assert.Null(wave2.GetLocalLog("REACTOR_WAVE2.LOG"));
        // The verify command stays visible while any wave still needs it; with every wave a
        // meltdown wave it is hidden.
        Assert.DoesNotContain(TERM_Command.ReactorVerify, level.Reactor.m_terminal.m_hiddenCommands);

        Assert.Equal("The reactor is not ready for cooling.", Type(wave2, "REACTOR_COOLDOWN"));
        // Sets the replicated state to waiting on wave 2, so cooling is only accepted from that
        // wave's terminal.
        level.Reactor.m_stateReplicator.State = new() { status = eReactorStatus.Startup_waitForVerify, stateCount = 2 };
        Assert.Equal("Cooling rejected: wrong terminal for this wave.", Type(wave3, "REACTOR_COOLDOWN"));
        Assert.Equal(eReactorStatus.Startup_waitForVerify, level.Reactor.m_currentState.status);
        Assert.Equal("Cooling confirmed.", Type(wave2, "REACTOR_COOLDOWN"));
        // Correct cooling advances to the next wave's intro rather than ending the wait in place.
        Assert.Equal((eReactorStatus.Startup_intro, 3), (level.Reactor.m_currentState.status, level.Reactor.m_currentWaveCount));

        level = Enter(new() { ObjectiveDataID = Id, MeltdownWaveIndices = [0, 1, 2, 3] });
        Assert.Contains(TERM_Command.ReactorVerify, level.Reactor.m_terminal.m_hiddenCommands);
    }

    [Fact]
    public void CustomCommandRunsFreeEventsAtOnceAndHeldOnesWhenItsPuzzleIsSolved()
    {
        var (open, sound, lightsOff) = (eWardenObjectiveEventType.OpenSecurityDoor, eWardenObjectiveEventType.PlaySound, eWardenObjectiveEventType.AllLightsOff);
        var vent = new CustomTerminalCommand
        {
            Command = "VENT_COOLANT",
            CommandEvents = [new() { Type = open }, new() { Type = sound, ChainPuzzle = StandInLevel.ChainedPuzzleID }, new() { Type = lightsOff }], PostCommandOutputs = [new() { Output = new() { UntranslatedText = "Venting coolant" } }]
        };
        // Five spares plus VENT_COOLANT ask for more slots than the terminal has, so a slot
        // warning is logged while VENT_COOLANT still works.
        var spares = Enumerable.Range(0, 5).Select(i => new CustomTerminalCommand { Command = "SPARE_" + i });
        var level = Enter(new() { ObjectiveDataID = Id, ReactorTerminal = new() { UniqueCommands = [vent, .. spares] } });
        Assert.Contains("MeltdownReactor >> LG_ComputerTerminal: Could not get any more unique command slots", Host.Log);

        // Cleared so only events run by this command are counted.
        WardenObjectiveManager.ExecutedEvents.Clear();
        // Typed in lower case, the command still matches and prints its post-command output.
        Assert.Equal("Venting coolant", Type(level.Reactor.m_terminal, "vent_coolant"));
        // Only the event before the chained puzzle runs at once; the puzzle event and every later
        // one wait.
        Assert.Equal(new[] { open }, WardenObjectiveManager.ExecutedEvents.Select(e => e.Type));
        var puzzle = level.Reactor.m_terminal.m_commandPuzzles.Values.Single();
        Assert.True(puzzle.IsActive);
        puzzle.Solve();
        // Solving the puzzle runs the held events in their listed order.
        Assert.Equal(new[] { open, sound, lightsOff }, WardenObjectiveManager.ExecutedEvents.Select(e => e.Type));
    }

    private static string Type(LG_ComputerTerminal terminal, string line)
    {
        // TypeLine returns true when the line is accepted; the helper returns the last output
        // line.
        Assert.True(terminal.m_command.TypeLine(line));
        return terminal.m_command.m_outputLines[^1];
    }

    [Fact]
    public void DestroyedComponentIgnoresLaterLevelEntries()
    {
        var level = Enter(new() { ObjectiveDataID = Id, StartupOnDrop = true });
        UnityEngine.Object.Destroy(Component(level)!);
        // After the component is destroyed, a reset state and a new entry no longer start the
        // reactor, so it stays idle.
        level.Reactor.m_stateReplicator.State = new();
        LevelAPI.InvokeEnterLevel();
        Assert.Equal(eReactorStatus.Inactive_Idle, level.Reactor.m_currentState.status);
    }
}
