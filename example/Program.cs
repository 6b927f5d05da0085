// The start: the host's part (what BepInEx and the game do) around the real plug-in, on a stand-in level.
using GameData;
using GTFO.API;
using LevelGeneration;
using MeltdownReactor;
using MeltdownReactor.Example;

// The single argument becomes MTFOPathAPI.CustomPath, which has to be set before the plug-in
// loads.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <custom folder>");
    return;
}

// 1. The loader loads the plug-in.
MTFO.API.MTFOPathAPI.CustomPath = args[0];
// This is read before Load because on a first run Load writes Template.json into this folder.
// Checked afterwards, the folder would always exist, and the demo would go on with no override
// files.
var firstRun = !Directory.Exists(EntryPoint.REACTOR_OVERRIDE_DATA_PATH);
new EntryPoint().Load();
if (firstRun)
{
    Console.WriteLine($"First run: the plug-in wrote {Path.Combine(EntryPoint.REACTOR_OVERRIDE_DATA_PATH, "Template.json")}. Put override files for objective {StandInLevel.ObjectiveID} there and start again.");
    return;
}

// 2-4. The rundown's data blocks and the level are built, then the players enter it.
var level = new StandInLevel();
var reactor = level.Reactor;
// OnBuildDone links the reactor terminal to the reactor and registers REACTOR_STARTUP and
// REACTOR_VERIFY on it, as the game's build step would before players enter.
reactor.OnBuildDone();
GameStateManager.CurrentStateName = eGameStateName.InLevel;
LevelAPI.InvokeEnterLevel();
// This is null when the plug-in attached nothing to the reactor. It is kept so the component can
// be destroyed at the end.
var component = reactor.GetComponent<MeltdownReactor.MeltdownReactor>();
Console.WriteLine(component == null ? $"\nNo override names objective {StandInLevel.ObjectiveID}: the reactor plays as in the game." : "\nThe reactor has a MeltdownReactor component.");

// 5. Every terminal.
foreach (var terminal in level.Terminals)
{
    // A command listed in m_hiddenCommands stays registered, but TypeLine will not reach it, so it
    // prints under hidden.
    var commands = terminal.m_command.m_commands;
    Console.WriteLine($"\n{terminal.ItemKey} in {terminal.SpawnNode.m_zone.AliasName}");
    Console.WriteLine("  commands: " + string.Join(", ", commands.Where(c => !terminal.m_hiddenCommands.Contains(c.Key)).Select(c => $"{c.Value.Name} ({c.Value.Description})")));
    Console.WriteLine("  hidden: " + string.Join(", ", commands.Where(c => terminal.m_hiddenCommands.Contains(c.Key)).Select(c => c.Value.Name)));
    // Keys are upper-cased file names, since AddLocalLog stores them that way; wave 2's log prints
    // as REACTOR_WAVE2.LOG.
    foreach (var (name, log) in terminal.m_localLogs)
    {
        Console.WriteLine($"  log {name}: {log.FileContent}");
    }
    if (terminal.m_password != null)
    {
        Console.WriteLine($"  password: {terminal.m_password}");
        Console.WriteLine("  hints: " + string.Join(" / ", terminal.m_passwordHints));
    }
}

// 6. The objective is played.
var cooldownTerminals = level.Terminals.Where(t => t.m_command.m_commands.Values.Any(c => c.Name == "REACTOR_COOLDOWN")).ToList();
Console.WriteLine("\nBefore start-up:");
// Before start-up no wave waits for cooling. Where the command is absent, Type prints that it is
// not a command here.
Type(reactor.m_terminal, "REACTOR_COOLDOWN");
// Initiate_startup always resets to wave 1 in Startup_intro, so it is sent only while the reactor
// is idle.
if (reactor.m_currentState.status == eReactorStatus.Inactive_Idle)
{
    reactor.AttemptInteract(eReactorInteraction.Initiate_startup, 0f);
}
for (int wave = 1; wave <= reactor.m_waveCountMax; wave++)
{
    Console.WriteLine($"\nWave {wave}:");
    Clock.Time += 1f;
    // Frame writes the state directly, so each pass shows wave n whatever the previous
    // verification did.
    level.Frame(eReactorStatus.Startup_intro, wave, 0.5f);
    Console.WriteLine($"  intro, half way: prop lights {level.Lights[0].m_color} and {level.Lights[1].m_color}, other light {level.Lights[2].m_color}");
    level.Frame(eReactorStatus.Startup_waitForVerify, wave);
    Console.WriteLine($"  HUD: {reactor.m_guiMessage} (timer {(reactor.m_guiPrintTimer ? "shown" : "hidden")})");
    foreach (var terminal in cooldownTerminals)
    {
        Type(terminal, "REACTOR_COOLDOWN");
    }
    // This is checked again because a cooldown command may have moved the state on. Verify_startup
    // then goes to the next wave's intro, or to Startup_complete on wave 4 of 4.
    if (reactor.m_currentState.status == eReactorStatus.Startup_waitForVerify)
    {
        Console.WriteLine("  verified as REACTOR_VERIFY would");
        reactor.AttemptInteract(eReactorInteraction.Verify_startup, 0f);
    }
}
Console.WriteLine($"Reactor: {reactor.m_currentState.status}");

// 7. The reactor terminal's custom commands, and their puzzles.
foreach (var (name, _) in reactor.m_terminal.m_command.m_commands.Values.Where(c => !c.Name.StartsWith("REACTOR_")).ToList())
{
    Console.WriteLine();
    WardenObjectiveManager.ExecutedEvents.Clear();
    Type(reactor.m_terminal, name);
    PrintEvents("at once");
}
// Only puzzles that ReceiveCommand switched on are solved. Solve clears IsActive and runs
// OnPuzzleSolved, whose events are printed next.
foreach (var ((command, _), puzzle) in reactor.m_terminal.m_commandPuzzles.Where(p => p.Value.IsActive))
{
    puzzle.Solve();
    PrintEvents($"when the puzzle of {reactor.m_terminal.m_command.m_commands[command].Name} is solved");
}

// 8. Live edit, until Enter; then the level is torn down.
Console.WriteLine($"\nWatching {EntryPoint.REACTOR_OVERRIDE_DATA_PATH}: edit a file to see live edit, press Enter to end.");
Console.ReadLine();
if (component != null)
{
    UnityEngine.Object.Destroy(component);
}

void Type(LevelGeneration.LG_ComputerTerminal terminal, string line)
{
    // The line count before typing marks where this command's output begins, so only the new lines
    // are printed.
    var printed = terminal.m_command.m_outputLines.Count;
    var known = terminal.m_command.TypeLine(line);
    var output = known ? terminal.m_command.m_outputLines.Skip(printed) : [$"'{line}' is not a command here"];
    Console.WriteLine($"  {terminal.ItemKey}> {line}: {string.Join(" / ", output)}");
}

void PrintEvents(string when)
{
    Console.WriteLine($"  events run {when}: {string.Join(", ", WardenObjectiveManager.ExecutedEvents.Select(e => e.Type))}");
    WardenObjectiveManager.ExecutedEvents.Clear();
}
