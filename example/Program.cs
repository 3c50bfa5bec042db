using System;

// Starts the scene, then runs one frame for each line typed and shows it
Scene scene = new Scene();
scene.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    Console.WriteLine(scene.Step(line));
}
