// The start: does the engine host's part for the project's components and prints the log.
// With no arguments: an A2Script and an A1Script; the host presses Space twice and A2's event reaches A1.
// With class names as arguments: those components on one object, run for three seconds.
using System;
using System.Linq;
using StandIn;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        Host.Reset();
        if (args.Length == 0)
        {
            new GameObject("A1").AddComponent<A1Script>();
            new GameObject("A2").AddComponent<A2Script>();
            Host.Step();
            for (int i = 0; i < 2; i++)
            {
                Host.PressKey(KeyCode.Space);
                Host.Step();
                Host.ReleaseKey(KeyCode.Space);
                Host.Run(0.5f);
            }
            return 0;
        }
        var game = typeof(A1Script).Assembly;
        var go = new GameObject("Example");
        foreach (var name in args)
        {
            var type = game.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
            if (type == null) { Console.Error.WriteLine($"No component class named {name}."); return 1; }
            go.AddComponent(type);
        }
        Host.Run(3f);
        return 0;
    }
}
