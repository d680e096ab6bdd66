// The start: the loader loads the plug-in, the world is created, the player spawns, frames run.
// What the plug-in logs goes to the console.
using BepInEx.Bootstrap;
using UnityEngine;

Chainloader.LoadPlugins(typeof(TALTATO.VanityOutfit.Plugin).Assembly);
World world = World.Create();
world.Player.OnSpawned();
Engine.Run(2f);
