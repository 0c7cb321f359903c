/*
 * Drives each skill of a fresh run through button presses and timed waits, then reads the log for
 * damage, sounds and effects and checks the Weapon and Slide machine states, the shown weapon
 * objects, the crosshair and the stocks. The expected damage values are multiples of the body
 * damage of 12.
 */
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;
using static Bulma.Tests.Host;
using Button = StandIn.Game.Button;

namespace Bulma.Tests
{
    public class SkillTests
    {
        static string Sound(uint id) => "sound " + id + " posted";

        [Fact]
        public void MachineGunFiresWhileHeldAndRefillsAfterFiringStops()
        {
            CharacterBody body = NewRun();
            CharacterBody enemy = Game.SpawnEnemy(1000f);
            Press(Button.Primary, 1f);
            string[] hits = Lines("damage Enemy:");
            Assert.True(hits.Length > 5);
            // 3.6 is 0.3 × 12; a crit doubles it to 7.2 and is named on the line.
            Assert.All(hits, h => Assert.Matches(@"^damage Enemy: (3\.6 from|7\.2 from .* crit)", h));
            // Each damage line comes with exactly one fire sound and one muzzle flash.
            Assert.Equal(hits.Length, Lines(Sound(Sounds.Play_Bulma_SMG_Fire)).Length);
            Assert.Equal(hits.Length, Lines("effect Muzzleflash1 at smgMuzzle").Length);
            GenericSkill primary = body.GetComponent<SkillLocator>().primary;
            Assert.Equal(50 - hits.Length, primary.stock);
            // The stock is still spent 1.9 s after the hold ends and is full again by 2.1 s.
            Game.Wait(1.9f);
            Assert.Equal(50 - hits.Length, primary.stock);
            Game.Wait(0.2f);
            Assert.Equal(50, primary.stock);
        }

        [Fact]
        public void RayGunChargesTicksAndEndsWithTheHeavyShot()
        {
            CharacterBody body = NewRun();
            Game.SpawnEnemy(1000f);
            Press(Button.Secondary);
            // The press enters SecondaryCast first; the Secondary state, with the blaster out,
            // follows within 0.3 s.
            Assert.Equal("SecondaryCast", State(body, "Weapon"));
            Game.Wait(0.3f);
            Assert.Equal("Secondary", State(body, "Weapon"));
            Assert.True(Shown(body, "blaster") && !Shown(body, "smg"));
            Assert.Contains(Log.lines, l => l.StartsWith("spawn BulmaLaserChargeEffect(Clone) at laserMuzzle"));
            Assert.Contains(Log.lines, l => l.StartsWith("spawn BulmaLaserEffect(Clone) at laserMuzzle"));
            Transform laserEnd = World.FindAll<ChildLocator>().Single(c => c.name == "BulmaLaserEffect(Clone)").FindChild("LaserEnd");
            // The laser's end sits 18 units along the aim ray.
            Assert.Equal(body.GetComponent<InputBankTest>().GetAimRay().GetPoint(18f), laserEnd.position);
            Game.Wait(1f);
            Assert.Equal("Idle", State(body, "Weapon"));
            // Only 78 and 156 values are kept, so a crit of the 78 = 6.5 × 12 hit would fail the
            // check; four plain hits arrive, alongside three TracerGolem effects and one
            // LaserTracer.
            Assert.Equal(new[] { "78", "78", "78", "78" }, Lines("damage Enemy:").Select(l => l.Split(' ')[2]).Where(d => d == "78" || d == "156"));
            Assert.Equal(3, Lines("effect TracerGolem").Length);
            Assert.Single(Lines("effect LaserTracer"));
            Assert.All(World.FindAll<Tracer>().Where(t => t.name == "LaserTracer(Clone)"), t => Assert.Equal(2f, t.beamObject.transform.localPosition.z));
            Assert.True(Shown(body, "smg") && !Shown(body, "blaster"));

            // A second press straight after the skill does not start it again.
            Press(Button.Secondary);
            Assert.Equal("Idle", State(body, "Weapon"));
        }

        [Fact]
        public void CapsuleCarDrivesRamsHonksAndLeaves()
        {
            CharacterBody body = NewRun();
            CharacterBody enemy = Game.SpawnEnemy(1000f);
            Press(Button.Utility);
            Game.Wait(0.3f);
            Assert.Equal("Utility", State(body, "Weapon"));
            var model = body.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
            var behaviour = body.GetComponent<BulmaBehaviour>();
            SkillLocator skills = body.GetComponent<SkillLocator>();
            Assert.True(Shown(body, "car"));
            // While driving, the body model is hidden once and the move speed is 21, three times
            // the 7 measured after leaving the car.
            Assert.Equal(1, model.invisibilityCount);
            Assert.True(body.HasBuff(Prefabs.car));
            Assert.Equal(21f, body.moveSpeed);
            Assert.Equal(55f, behaviour.networkedCarHealth);
            Assert.Equal("HONK", Language.Get(skills.primary.skillDef.skillNameToken));
            Assert.Single(Lines(Sound(Sounds.Play_Bulma_Engine_Low_Loop)));
            Assert.Single(Lines(Sound(Sounds.Play_Bulma_Engine_High_Loop)));

            Press(Button.Forward, 1f);
            // One ram in a second of driving: 33.6 is 2.8 × 12, doubled on a crit.
            Assert.Matches(@"^damage Enemy: (33\.6 from|67\.2 from .* crit)", Assert.Single(Lines("damage Enemy")));

            Log.lines.Clear();
            Press(Button.Primary, 1f);
            Game.Wait(0.1f);
            Assert.Single(Lines(Sound(Sounds.Play_Bulma_Horn_Loop)));
            // Exactly one of the numbered sound lines ends in stopped once the horn is released.
            Assert.Single(Lines("sound #"), l => l.EndsWith("stopped"));

            Press(Button.Utility);
            Game.Wait(0.1f);
            Assert.Equal("Idle", State(body, "Weapon"));
            Assert.False(Shown(body, "car"));
            Assert.Equal(0, model.invisibilityCount);
            Assert.False(body.HasBuff(Prefabs.car));
            Assert.Equal(7f, body.moveSpeed);
            Assert.Equal("Machine Gun", Language.Get(skills.primary.skillDef.skillNameToken));
            // Counting from the clear before the horn, leaving the car brings the numbered sound
            // lines to three.
            Assert.Equal(3, Lines("sound #").Length);
            // The utility is still at 0 stock 4.9 s after leaving (0.1 + 4.8) and back to 1 by 5.1
            // s.
            Assert.Equal(0, skills.utility.stock);
            Game.Wait(4.8f);
            Assert.Equal(0, skills.utility.stock);
            Game.Wait(0.2f);
            Assert.Equal(1, skills.utility.stock);
        }

        [Fact]
        public void RocketLauncherFiresFourRocketsThenEndsTheStance()
        {
            CharacterBody body = NewRun();
            Game.SpawnEnemy(1000f);
            Press(Button.Special);
            Game.Wait(0.3f);
            SkillLocator skills = body.GetComponent<SkillLocator>();
            Assert.Equal("Special", State(body, "Slide"));
            Assert.True(Shown(body, "rpg") && Shown(body, "rocket") && !Shown(body, "smg"));
            Assert.Equal("BulmaRPGCrosshair", Game.Crosshair(body));
            Assert.Equal(("Rocket Launcher", 4), (Language.Get(skills.primary.skillDef.skillNameToken), skills.primary.stock));

            // The first shot hides the loaded rocket, moves the body to negative z and deals 96 =
            // 8 × 12 with a one-second stun, leaving 904 of 1000.
            Press(Button.Primary);
            Assert.False(Shown(body, "rocket"));
            Assert.True(body.transform.position.z < 0f);
            Assert.Equal(new[] { "damage Enemy: 96 from BulmaBody(Clone) Stun1s, health 904" }, Lines("damage Enemy"));
            // The rocket is shown again within half a second.
            Game.Wait(0.5f);
            Assert.True(Shown(body, "rocket"));
            for (int i = 0; i < 3; i++)
            {
                Press(Button.Primary);
                Game.Wait(0.5f);
            }
            // After the fourth rocket the stance ends by itself: Idle on the Slide machine, the
            // smg back, the default crosshair and Machine Gun as primary.
            Assert.Equal(4, Lines("projectile BulmaRPGProjectile").Length);
            Assert.Equal("Idle", State(body, "Slide"));
            Assert.True(Shown(body, "smg") && !Shown(body, "rpg"));
            Assert.Equal("default", Game.Crosshair(body));
            Assert.Equal("Machine Gun", Language.Get(skills.primary.skillDef.skillNameToken));
        }

        [Fact]
        public void RocketLauncherEndsOnASecondPressAfterTheDelay()
        {
            CharacterBody body = NewRun();
            Press(Button.Special);
            Game.Wait(0.3f);
            // A press 0.3 s in does not end the stance but one 0.7 s in does, so the delay lies
            // between those times.
            Press(Button.Special);
            Assert.Equal("Special", State(body, "Slide"));
            Game.Wait(0.4f);
            Press(Button.Special);
            Assert.Equal("Idle", State(body, "Slide"));
        }

        [Fact]
        public void OtherSkillsWaitWhileTheCarTheLauncherOrACastIsOut()
        {
            CharacterBody body = NewRun();
            SkillLocator skills = body.GetComponent<SkillLocator>();
            Press(Button.Special);
            Assert.Equal("SpecialCast", State(body, "Slide"));
            // Secondary and utility are refused both during SpecialCast and in the Special stance;
            // their stocks staying at 1 show the presses spent nothing.
            Press(Button.Secondary);
            Press(Button.Utility);
            Assert.Equal("Idle", State(body, "Weapon"));
            Game.Wait(0.3f);
            Press(Button.Secondary);
            Press(Button.Utility);
            Assert.Equal("Idle", State(body, "Weapon"));
            Assert.Equal((1, 1), (skills.secondary.stock, skills.utility.stock));
            Assert.True(skills.primary.CanExecute());

            body = NewRun();
            skills = body.GetComponent<SkillLocator>();
            Press(Button.Utility);
            Game.Wait(0.3f);
            // In the car, secondary and special are refused the same way.
            Press(Button.Secondary);
            Press(Button.Special);
            Assert.Equal(("Utility", "Idle"), (State(body, "Weapon"), State(body, "Slide")));
            Assert.Equal((1, 1), (skills.secondary.stock, skills.special.stock));
            // The primary in the car runs PrimaryHonk on the Slide machine, since the Weapon
            // machine is holding Utility.
            Press(Button.Primary);
            Assert.Equal("PrimaryHonk", State(body, "Slide"));
        }
    }
}
