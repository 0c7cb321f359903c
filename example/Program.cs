// The start: loads the plug-in through the stand-in host as BepInEx would, shows what it
// registered and the lobby, starts a run with the survivor and plays it from standard input.
using System;
using System.Globalization;
using System.Linq;
using Bulma;
using DBZUtilities;
using RoR2;
using StandIn;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Each input line is a command word with an optional number; the loop runs until end of input,
    /// and an unknown word is only reported.
    /// </summary>
    static void Main(string[] args)
    {
        // Makes the invariant culture the threads' default, so printed numbers do not follow the
        // machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        bool dbz = args.Contains("--dbz");
        int skinArg = Array.IndexOf(args, "--skin");
        // --skin takes the next argument as the skin index: "--skin 1" gives 1, and without --skin
        // the index is 0.
        uint skin = skinArg >= 0 ? uint.Parse(args[skinArg + 1]) : 0u;

        // With --dbz the DBZUtils plug-in is listed ahead of MainPlugin; otherwise MainPlugin is
        // loaded alone.
        Chainloader.Load(dbz ? new[] { typeof(DBZUtilsPlugin), typeof(MainPlugin) } : new[] { typeof(MainPlugin) });
        // AddSurvivorDef appends to Catalog.survivors, so the last entry is the survivor
        // registered most recently; Last throws if there is none.
        SurvivorDef survivor = Catalog.survivors.Last();
        PrintContent(survivor);
        ShowLobby(survivor);
        Game.StartRun(survivor, skin);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Any run of spaces separates words; a blank line gives no words and is skipped.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            // Reads the second word with a dot as decimal point, else the command's fallback:
            // "wait" passes 1, "wait 2.5" passes 2.5.
            float number(float fallback) => words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : fallback;
            Console.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "m1": Game.Hold(Game.Button.Primary, number(0)); break;
                case "m2": Game.Hold(Game.Button.Secondary, number(0)); break;
                case "shift": Game.Hold(Game.Button.Utility, number(0)); break;
                case "r": Game.Hold(Game.Button.Special, number(0)); break;
                case "jump": Game.Hold(Game.Button.Jump, number(0)); break;
                case "w": Game.Hold(Game.Button.Forward, number(0)); break;
                case "wait": Game.Wait(number(1)); break;
                case "enemy": Game.SpawnEnemy(number(100)); break;
                case "hurt": Game.Hurt(number(0)); break;
                case "pickup": Game.TakePickups(); break;
                case "command":
                    // Nothing in this loop turns the flag off again.
                    Game.commandArtifact = true;
                    Console.WriteLine("artifact Command on");
                    break;
                case "lobby": ShowLobby(survivor); break;
                case "status": PrintStatus(Game.player); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
    }

    /// <summary>
    /// One slot order shared by PrintContent and PrintStatus.
    /// </summary>
    static (string, GenericSkill)[] Slots(SkillLocator skills) =>
        new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) };

    static void PrintContent(SurvivorDef survivor)
    {
        // Skills come from the prefab, and each slot shows its family's first variant, not what a
        // live body holds.
        var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
        Console.WriteLine($"survivor {Language.Get(survivor.cachedName)}: body {survivor.bodyPrefab.name}, display {survivor.displayPrefab.name}");
        Console.WriteLine($"  passive {Language.Get(skills.passiveSkill.skillNameToken)}");
        foreach (var (slot, skill) in Slots(skills))
            Console.WriteLine($"  {slot} {Language.Get(skill.skillFamily.variants[0].skillDef.skillNameToken)}");
        foreach (ItemDef item in Catalog.items)
            Console.WriteLine($"item {item.name}: {Language.Get(item.nameToken)}{(item.hidden ? " (hidden)" : "")}");
        foreach (GameObject master in Catalog.masters)
            Console.WriteLine($"master {master.name}: body {Language.Get(master.GetComponent<CharacterMaster>().bodyPrefab.GetComponent<CharacterBody>().baseNameToken)}");
    }

    /// <summary>One more display model in the lobby, with the survivor's skins listed.</summary>
    static void ShowLobby(SurvivorDef survivor)
    {
        GameObject display = UnityEngine.Object.Instantiate(survivor.displayPrefab);
        World.Tick();
        // Skins come from the body prefab's model, not from the display copy.
        var skins = survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
        Console.WriteLine($"lobby {display.name}: skins {string.Join(", ", skins.Select(s => Language.Get(s.nameToken)))}");
    }

    static void PrintStatus(CharacterBody body)
    {
        var health = body.healthComponent;
        // The body must carry a BulmaBehaviour for the car health printed below.
        var behaviour = body.GetComponent<BulmaBehaviour>();
        Console.WriteLine($"status {body.name}{(health.alive ? "" : " (dead)")}");
        // 0.## prints at most two decimals without trailing zeros: 12.5 stays 12.5, and 100.0
        // prints as 100.
        Console.WriteLine($"  health {health.health:0.##} of {health.fullHealth:0.##}, car health {behaviour.networkedCarHealth:0.##}");
        Console.WriteLine($"  damage {body.damage:0.##}, attack speed {body.attackSpeed:0.##}, move speed {body.moveSpeed:0.##}, regen {body.regen:0.##}, crit {body.crit:0.##}, armor {body.armor:0.##}");
        // Zero counts are left out, and DefaultIfEmpty prints "none" for an empty list.
        Console.WriteLine($"  buffs: {string.Join(", ", body.activeBuffs.Select(b => $"{b.Key.name} x{b.Value}").DefaultIfEmpty("none"))}");
        Console.WriteLine($"  items: {string.Join(", ", body.inventory.items.Select(i => $"{i.Key.name} x{i.Value}").DefaultIfEmpty("none"))}");
        var skills = body.GetComponent<SkillLocator>();
        foreach (var (slot, skill) in Slots(skills))
            Console.WriteLine($"  {slot} {Language.Get(skill.skillDef.skillNameToken)} {skill.stock} of {skill.maxStock}");
        Console.WriteLine($"  machines: {string.Join(", ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName} {m.state?.GetType().Name}"))}");
        Transform model = body.GetComponent<ModelLocator>().modelTransform;
        // true includes meshes under inactive objects, so switched-off meshes reach the hidden
        // list.
        var meshes = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        Console.WriteLine($"  shown: {string.Join(" ", meshes.Where(m => m.gameObject.activeInHierarchy).Select(m => m.name))}");
        Console.WriteLine($"  hidden: {string.Join(" ", meshes.Where(m => !m.gameObject.activeInHierarchy).Select(m => m.name))}");
        // Invisible means invisibilityCount is above 0.
        Console.WriteLine($"  model {(model.GetComponent<CharacterModel>().invisibilityCount > 0 ? "invisible" : "visible")}, crosshair {Game.Crosshair(body)}, position {body.transform.position}");
    }
}
