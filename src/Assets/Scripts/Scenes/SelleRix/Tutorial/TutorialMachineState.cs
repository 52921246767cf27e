/*
 * Tutorial runner states: idle, running, three kinds of wait, finished.
 */
namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    public enum TutorialMachineState
    {
        Idle,
        Running,
        WaitingTimer,
        WaitingRecVal,
        WaitingForBlockNav,
        Finished
    }
}
