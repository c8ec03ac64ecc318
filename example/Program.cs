// Starts the plug-in as BepInEx would and runs the commands on standard input, one a line (see README.md).
using System;
using System.IO;

Example.Host.Start(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config"));
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
    Console.WriteLine("> " + line.Trim());
    string said = Example.Host.Run(line);
    if (said.Length > 0) Console.WriteLine(said);
}
