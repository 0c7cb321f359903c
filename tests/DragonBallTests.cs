using System.IO;
using System.Linq;
using RoR2;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;
using static Bulma.Tests.Host;
using Button = StandIn.Game.Button;

namespace Bulma.Tests
{
    public class DragonBallTests
    {
        /// <summary>An enemy that one machine gun shot kills.</summary>
        static void Kill()
        {
            // 0.2 seconds of game time lets the shot land and the kill resolve before the caller
            // reads the log.
            Game.SpawnEnemy(3f);
            Press(Button.Primary);
            Game.Wait(0.2f);
        }

        /// <summary>
        /// Space-separated names of the balls with no stacks, in catalog order; a single name when
        /// only one kind is missing.
        /// </summary>
        static string Missing(CharacterBody body) => string.Join(" ", Prefabs.dragonballs.Where(b => body.inventory.GetItemCount(b) == 0).Select(b => b.name));

        [Fact]
        public void DropChanceComesFromTheConfigFile()
        {
            // The chance loaded in this process is 15; the example runs below read their own
            // config from a fresh folder.
            Assert.Equal(15, loadedChance);
            string folder = Directory.CreateTempSubdirectory().FullName;
            string config = Path.Combine(folder, "BepInEx", "config");
            Directory.CreateDirectory(config);
            string input = "enemy 3\nm1\nwait 0.2\nenemy 3\nm1\nwait 0.2\npickup\nstatus\n";

            File.WriteAllText(Path.Combine(config, "com.Garterio.Bulma.cfg"), "[Chance To Drop DragonBalls On Kill]\nChance = 100\n");
            string output = RunExample(input, folder);
            // At 100 both kills drop, giving two dragon balls held once each.
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("droplet DragonBall")));
            Assert.Matches(@"items: DragonBall\d x1, DragonBall\d x1", output);

            File.WriteAllText(Path.Combine(config, "com.Garterio.Bulma.cfg"), "[Chance To Drop DragonBalls On Kill]\nChance = -1\n");
            output = RunExample(input, folder);
            Assert.DoesNotContain("droplet", output);
            Assert.Contains("items: none", output);
        }

        [Fact]
        public void KillsDropOnlyMissingKindsUntilAllSevenAreHeld()
        {
            CharacterBody body = NewRun();
            MainPlugin.dragonballPercentage.Value = 100;
            // Holds five of the seven kinds, leaving the first and the last missing.
            foreach (ItemDef ball in Prefabs.dragonballs.Skip(1).Take(5)) body.inventory.GiveItem(ball);
            Kill();
            Assert.Contains(Lines("droplet").Single().Split(' ')[1], Missing(body).Split(' '));

            Game.TakePickups();
            Assert.Equal(6, Prefabs.dragonballs.Count(b => body.inventory.GetItemCount(b) == 1));
            Log.lines.Clear();
            Kill();
            // With one kind left the drop is exactly that one; the split cuts off the position
            // after " at ".
            Assert.Equal($"droplet {Missing(body)}", Lines("droplet").Single().Split(" at ")[0]);
            Game.TakePickups();
            Log.lines.Clear();
            Kill();
            // All seven are held now, because the wish takes about two seconds to consume them, so
            // no missing kind remains to drop.
            Assert.Empty(Lines("droplet"));
        }

        [Fact]
        public void NoDropBelowTheChance()
        {
            NewRun();
            MainPlugin.dragonballPercentage.Value = -1;
            Kill();
            Assert.Single(Lines("death Enemy"));
            Assert.Empty(Lines("droplet"));
        }

        [Fact]
        public void AKillByTwoBulmaBodiesRollsOnceForEach()
        {
            CharacterBody body = NewRun();
            MainPlugin.dragonballPercentage.Value = 100;
            CharacterBody other = Game.Spawn(Survivor.bodyPrefab, new Vector3(1f, 0f, 0f));
            CharacterBody enemy = Game.SpawnEnemy(10f);
            // 3 + 3 + 4 meets the enemy's 10 health on the last hit; each distinct attacker leaves
            // one BulmaDamageHolder, the repeat hit by body adds none, and each holder rolls once.
            enemy.healthComponent.TakeDamage(new DamageInfo { attacker = other.gameObject, damage = 3f });
            enemy.healthComponent.TakeDamage(new DamageInfo { attacker = body.gameObject, damage = 3f });
            enemy.healthComponent.TakeDamage(new DamageInfo { attacker = body.gameObject, damage = 4f });
            Assert.Equal(2, enemy.GetComponents<BulmaDamageHolder>().Length);
            Assert.Equal(2, Lines("droplet").Length);
        }

        [Fact]
        public void CommandArtifactLeavesDragonBallsAsPickups()
        {
            CharacterBody body = NewRun();
            MainPlugin.dragonballPercentage.Value = 100;
            Game.commandArtifact = true;
            Kill();
            // Under the command artifact a dragon ball stays a plain pickup, unlike the boost
            // droplet below, which becomes a command choice.
            Assert.Single(Lines("pickup DragonBall"));
            Assert.Empty(Lines("command choice"));
            PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex(Prefabs.boostHP.itemIndex), Vector3.zero, Vector3.up);
            Assert.Single(Lines("command choice " + Prefabs.boostHP.name));
            Game.TakePickups();
            Assert.Equal(1, body.inventory.items.Sum(i => i.Value));
        }

        [Fact]
        public void SeventhBallGrantsAWish()
        {
            CharacterBody body = NewRun();
            foreach (ItemDef ball in Prefabs.dragonballs) body.inventory.GiveItem(ball);
            // The summon effect shows within 0.1 seconds, but the items change only between 1.9
            // and 2.1 seconds.
            Game.Wait(0.1f);
            Assert.Single(Lines("effect ShenlongSummonEffect at base"));
            Game.Wait(1.8f);
            Assert.Equal(0, body.inventory.GetItemCount(Prefabs.boostDamage));
            Game.Wait(0.2f);
            Assert.All(Prefabs.dragonballs, b => Assert.Equal(0, body.inventory.GetItemCount(b)));
            Assert.Equal(5, body.inventory.GetItemCount(Prefabs.boostDamage));
            Assert.Single(Lines("effect StatUpEffect at center \"Damage Up!\""));
            // Five damage boosts at 10% each: 12 × (1 + 0.1 × 5) = 18.
            Assert.Equal(18f, body.damage, 3);
        }

        [Fact]
        public void WishesFillTheBoostsInOrderThenPickAtRandom()
        {
            CharacterBody body = NewRun();
            var order = new[] { Prefabs.boostDamage, Prefabs.boostAtkSpeed, Prefabs.boostHP, Prefabs.boostSpeed, Prefabs.boostRegen, Prefabs.boostCrit };
            var texts = new[] { "Damage", "AttackSpeed", "HP", "MovementSpeed", "Regen", "Crit" };
            // The first six sets fill the six boosts in order, five stacks each; the seventh adds
            // five to one boost picked at random.
            for (int i = 0; i < 7; i++)
            {
                foreach (ItemDef ball in Prefabs.dragonballs) body.inventory.GiveItem(ball);
                Game.Wait(2.1f);
                if (i < 6)
                {
                    Assert.Equal(5, body.inventory.GetItemCount(order[i]));
                    Assert.Equal(texts[i] + " Up!", Prefabs.statUpEffect.GetComponentInChildren<TextMeshPro>().text);
                }
            }
            // 6 × 5 + 5 = 35 stacks, with exactly one boost at 10.
            Assert.Equal(35, order.Sum(b => body.inventory.GetItemCount(b)));
            Assert.Single(order, b => body.inventory.GetItemCount(b) == 10);
            int Stacks(ItemDef boost) => body.inventory.GetItemCount(boost);
            // Per stack: 10% damage on a base of 12, 0.1 attack speed on a base of 1, and 2 crit
            // on a base of 1.
            Assert.Equal(12f * (1f + 0.1f * Stacks(Prefabs.boostDamage)), body.damage, 3);
            Assert.Equal(1f + 0.1f * Stacks(Prefabs.boostAtkSpeed), body.attackSpeed, 3);
            Assert.Equal(1f + 2f * Stacks(Prefabs.boostCrit), body.crit, 3);
        }

        [Fact]
        public void CarTakesHitsUntilItBreaks()
        {
            CharacterBody body = NewRun();
            var behaviour = body.GetComponent<BulmaBehaviour>();
            Press(Button.Utility);
            Game.Wait(0.3f);
            Game.Hurt(20f);
            // The car absorbs 20 of its 55 health, and the body keeps all 110.
            Assert.Equal((35f, 110f), (behaviour.networkedCarHealth, body.healthComponent.health));
            Game.Hurt(35f);
            Assert.Equal((0f, 110f), (behaviour.networkedCarHealth, body.healthComponent.health));
            Assert.False(body.HasBuff(Prefabs.car));
            Assert.Single(Lines("effect RoboCratePodGroundImpact"));
            Assert.Single(Lines("effect ImpactToolbotDashLarge"));

            body = NewRun();
            behaviour = body.GetComponent<BulmaBehaviour>();
            Press(Button.Utility);
            Game.Wait(0.3f);
            Game.Hurt(70f);
            // 70 against 55 of car health breaks the car, and the extra 15 reaches the body: 110 −
            // 15 = 95.
            Assert.Equal((0f, 95f), (behaviour.networkedCarHealth, body.healthComponent.health));
            Assert.False(body.HasBuff(Prefabs.car));
            Game.Wait(0.5f);
            // Weapon stays in Utility for between 0.5 and 1 second after the break, then returns
            // to Idle with the car hidden.
            Assert.Equal("Utility", State(body, "Weapon"));
            Game.Wait(0.5f);
            Assert.Equal("Idle", State(body, "Weapon"));
            Assert.False(Shown(body, "car"));
        }

        [Fact]
        public void DeathRunsHerDeathStateAndEndsTheCarFirst()
        {
            CharacterBody body = NewRun();
            Press(Button.Utility);
            Game.Wait(0.3f);
            Log.lines.Clear();
            Game.Hurt(1000f);
            // The weapon and slide machines go idle, ending the car, before the body enters
            // DeathState, and the model is hidden and shown again.
            Assert.Equal(new[] { "death BulmaBody(Clone)", "state Weapon: Idle", "state Slide: Idle", "state Body: DeathState", "hidden bulma", "shown bulma" },
                Log.lines.Where(l => l.StartsWith("death") || l.StartsWith("state") || l.EndsWith(" bulma")));
            Assert.Single(Lines("ragdoll bulma: 22 bones"));
            Assert.False(Shown(body, "car"));
            Assert.Equal(0, body.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().invisibilityCount);
        }
    }
}
