/// <summary>
/// Holds process-wide flags for nursery completion, active dialogue, memory and panic that any
/// script can read or set; as static fields they all start false, survive scene loads within one
/// run, and are not saved.
/// </summary>
public static class GameState
{
    private static bool hasCompletedNursery = false;
    private static bool isDialogueActive = false;
    private static bool isInMemory = false;
    private static bool isPanicking = false;

    public static bool HasCompletedNursery
    {
        get { return hasCompletedNursery; }
        set { hasCompletedNursery = value; }
    }

    public static bool IsDialogueActive
    {
        get { return isDialogueActive; }
        set { isDialogueActive = value; }
    }

    public static bool IsInMemory
    {
        get { return isInMemory; }
        set { isInMemory = value; }
    }

    public static bool IsPanicking
    {
        get { return isPanicking; }
        set { isPanicking = value; }
    }
}
