/*
 * Cell states for the hex grid. Choicable shares its value with Choice and ChoiceFieldIsClicked
 * with Disabled, so a switch can list only one name of each pair.
 */
namespace Prefabs
{
    public enum HexaState
    {
        None,
        Empty,
        Set,
        SetAndGrounded,
        SetAndUngrounded,
        Error,
        Conflict,
        Source,
        Target,
        TargetMutable,
        TargetMutableError,
        FutureTarget,
        TargetAchieved,
        Disabled,
        Changing,
        Activ,
        Player,
        Choice,
        ChoiceAssignment,
        // keypad states as GameControllerScript names them
        Choicable = Choice,
        ChoiceFieldIsClicked = Disabled
    }
}
