using System;

public static class ChatCommandRegistry
{
    public static void RegisterCommandsFrom(Type type)
    {
    }
}
