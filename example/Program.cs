// The host's part: what Unity itself would do. Builds the boot scene and reads a person's steps from standard input.
using System;
using OddSpell.Example;

Host.Start();
string line;
while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    string output = Host.Execute(line);
    if (!string.IsNullOrEmpty(output))
    {
        Console.WriteLine(output);
    }
}
Host.Stop();
