using System;

/// <summary>
/// Invokes a delegate only when something is subscribed.
/// </summary>
public static class SafeInvokeExtension
{
    public static void SafeInvoke(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void SafeInvoke<T>(this Action<T> action, T value)
    {
        if (action != null)
        {
            action(value);
        }
    }
}
