// The host's part: what Unity itself would do. Builds the boot scene and reads a person's steps from standard input.
using System;
using OddSpell.Example;

Host.Start();
string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    string output;
    try
    {
        output = Host.Execute(line);
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
    {
        output = $"Could not read step: {line} ({e.Message})";
    }
    if (!string.IsNullOrEmpty(output))
    {
        Console.WriteLine(output);
    }
}
Host.Stop();
