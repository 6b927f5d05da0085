using HarmonyLib;
using LevelGeneration;
using Localization;

namespace MeltdownReactor;

[HarmonyPatch(typeof(LG_ComputerTerminalCommandInterpreter), nameof(LG_ComputerTerminalCommandInterpreter.ReceiveCommand))]
internal static class Patch_LG_ComputerTerminalCommandInterpreter
{
    /// <summary>
    /// A custom command of the reactor terminal runs its immediate events and outputs, then the
    /// game's handling starts its chained puzzles. Otherwise REACTOR_COOLDOWN (UniqueCommand5) on a
    /// terminal connected to a meltdown reactor is answered here, and the game's handling is skipped.
    /// </summary>
    [HarmonyPrefix]
    private static bool Pre_ReceiveCommand(LG_ComputerTerminalCommandInterpreter __instance, TERM_Command cmd)
    {
        var terminal = __instance.m_terminal;
        var meltdownReactor = terminal.ConnectedReactor?.GetComponent<MeltdownReactor>();
        if (meltdownReactor == null)
        {
            return true;
        }
        var reactor = meltdownReactor.ChainedReactor;
        if ((terminal == reactor.m_terminal && meltdownReactor.TryRunCustomCommand(cmd)) || cmd != TERM_Command.UniqueCommand5)
        {
            return true;
        }
        if (reactor.m_currentState.status != eReactorStatus.Startup_waitForVerify)
        {
            __instance.AddOutput(GetText(MeltdownReactor.NotReadyForVerificationOutputTextID, "Reactor is not ready for the cooling protocol."));
        }
        else if (meltdownReactor.IsCorrectTerminal(terminal))
        {
            __instance.AddOutput(GetText(MeltdownReactor.CorrectTerminalOutputTextID, "Reactor cooling protocol confirmed."));
            reactor.AttemptInteract(eReactorInteraction.Verify_startup, 0f);
        }
        else
        {
            __instance.AddOutput(GetText(MeltdownReactor.IncorrectTerminalOutputTextID, "Wrong terminal for this wave's cooling protocol."));
        }
        return false;
    }

    /// <summary>
    /// A text ID that was not found stays 0, and the built-in English line is used.
    /// </summary>
    private static string GetText(uint id, string fallback)
    {
        return id == 0 ? fallback : Text.Get(id);
    }
}
