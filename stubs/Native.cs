// Stand-in for the device haptics plugin (Native.HapticFeedback): each call prints one line.
using System;

public static class Native
{
    public enum HapticFeedbackStyle
    {
        ImpactLight,
        ImpactMedium,
        ImpactHeavy,
        Selection,
        Success,
        Warning,
        Failure
    }

    public static void HapticFeedback(int type)
    {
        Console.WriteLine("[Native] HapticFeedback " + type);
    }

    public static void HapticFeedback(HapticFeedbackStyle style)
    {
        Console.WriteLine("[Native] HapticFeedback " + style);
    }
}
