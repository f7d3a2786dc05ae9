using System;
using UnityEngine;

// The host's part: loads the game scene, runs the player loop and feeds it the input lines read from stdin.
GameScene.Load();
string line;
while ((line = Console.ReadLine()) != null)
    Commands.Execute(line);
PlayerPrefs.Save();
