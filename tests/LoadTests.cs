/*
 * Checks what loading the plug-in registers (the survivor, her passive and four skills, the items
 * and the master) and the body a fresh run spawns from it.
 */
using System.Linq;
using UnityEngine;
using RoR2;
using StandIn;
using Xunit;
using static Bulma.Tests.Host;

namespace Bulma.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginRegistersTheSurvivorAndSpawnsHerBody()
        {
            SurvivorDef survivor = Survivor;
            Assert.Equal("Bulma", Language.Get(survivor.cachedName));
            var skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            Assert.Equal("DragonBalls", Language.Get(skills.passiveSkill.skillNameToken));
            // Each slot is read through the first variant of its skill family, in the order
            // primary, secondary, utility, special.
            Assert.Equal(new[] { "Machine Gun", "Ray Gun", "Capsule: Renault 5 Turbo", "Capsule: Rocket Launcher" },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => Language.Get(s.skillFamily.variants[0].skillDef.skillNameToken)));
            // Seven visible items share the DragonBall name, and six hidden items are counted
            // apart from them.
            Assert.Equal(7, Catalog.items.Count(i => !i.hidden && Language.Get(i.nameToken) == "DragonBall"));
            Assert.Equal(6, Catalog.items.Count(i => i.hidden));
            GameObject master = Catalog.masters.Single(m => m.name == "BulmaMaster");
            Assert.Same(survivor.bodyPrefab, master.GetComponent<CharacterMaster>().bodyPrefab);

            CharacterBody body = NewRun();
            Assert.Equal(110f, body.healthComponent.health);
            Assert.Equal(110f, body.healthComponent.fullHealth);
            Assert.Equal(12f, body.damage);
            // The tuple checks the Body, Weapon and Slide machines in one assertion, so a mismatch
            // shows all three states at once.
            Assert.Equal(("CharacterMain", "Idle", "Idle"), (State(body, "Body"), State(body, "Weapon"), State(body, "Slide")));
            var primary = body.GetComponent<SkillLocator>().primary;
            Assert.Equal(("Machine Gun", 50, 50), (Language.Get(primary.skillDef.skillNameToken), primary.stock, primary.maxStock));
            Assert.True(Shown(body, "smg"));
            // At the start only the smg is shown.
            Assert.False(Shown(body, "rpg") || Shown(body, "blaster") || Shown(body, "car"));
        }
    }
}
