/*
 * Checks the lobby display's pose cycle, the meshes each skin shows, the car health sync through a
 * network writer and reader, and the voice lines, which run in a separate process with and without
 * a flag.
 */
using System.IO;
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Bulma.Tests.Host;

namespace Bulma.Tests
{
    public class LobbyTests
    {
        [Fact]
        public void EachLobbyDisplayPlaysTheNextPoseWithTheSmgHidden()
        {
            NewRun();
            var poses = new System.Collections.Generic.List<string>();
            // Twenty-two displays trace the cycle: instance 0 is default, instances 1 to 19 play
            // DisplayPose0 to DisplayPose18, instance 20 is default again and 21 plays
            // DisplayPose0, so the cycle has twenty entries.
            for (int i = 0; i < 22; i++)
            {
                Log.lines.Clear();
                GameObject display = Object.Instantiate(Survivor.displayPrefab);
                // One tick is needed before the display's scale, sound and animation lines can be
                // read.
                World.Tick();
                Assert.Equal(1.25f, display.transform.localScale.x);
                Assert.Single(Lines($"sound {Sounds.Play_Bulma_Select} posted"));
                var locator = display.GetComponentInChildren<ChildLocator>();
                // The pose is the last word of the single layer-0 animation line; with no such
                // line the display counts as default.
                string pose = Lines("animation layer 0:").SingleOrDefault()?.Split(' ').Last() ?? "default";
                // The smg is hidden exactly when a named pose plays.
                Assert.Equal(pose != "default", !locator.FindChild("smg").gameObject.activeSelf);
                poses.Add(pose);
            }
            var expected = new[] { "default" }.Concat(Enumerable.Range(0, 19).Select(i => "DisplayPose" + i)).Concat(new[] { "default", "DisplayPose0" });
            Assert.Equal(expected, poses);
            var skins = Survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            Assert.Equal(new[] { "Youth", "Young", "Bunny" }, skins.Select(s => Language.Get(s.nameToken)));
        }

        [Theory]
        [InlineData(0u, "youth")]
        [InlineData(1u, "young")]
        [InlineData(2u, "bunny")]
        public void EachSkinShowsOnlyItsMeshesAndTheSmg(uint skin, string meshes)
        {
            CharacterBody body = NewRun(skin);
            var shown = body.GetComponent<ModelLocator>().modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true)
                .Where(r => r.gameObject.activeInHierarchy).Select(r => r.name);
            // Only these four renderers are active, every other skinned mesh under the model is
            // not, and their order is part of the check.
            Assert.Equal(new[] { meshes, meshes + "Outline", "smg", "smgOutline" }, shown);
        }

        [Fact]
        public void CarHealthReachesAnotherBehaviourThroughTheWriterAndReader()
        {
            CharacterBody body = NewRun();
            var server = body.GetComponent<BulmaBehaviour>();
            var client = new GameObject("Client").AddComponent<BulmaBehaviour>();

            // Setting through the Network-prefixed property sets the dirty mask to 1, which is
            // what makes the next non-initial serialize write the value.
            server.NetworknetworkedCarHealth = 42f;
            Assert.Equal(1u, server.syncVarDirtyBits);
            var writer = new NetworkWriter();
            Assert.True(server.OnSerialize(writer, false));
            client.OnDeserialize(new NetworkReader(writer.ToArray()), false);
            Assert.Equal(42f, client.networkedCarHealth);

            // With no dirty bits the update writes a single zero byte and returns false, so the
            // client keeps its own 7.
            server.ClearAllDirtyBits();
            writer = new NetworkWriter();
            Assert.False(server.OnSerialize(writer, false));
            Assert.Equal(new byte[] { 0 }, writer.ToArray());
            client.networkedCarHealth = 7f;
            client.OnDeserialize(new NetworkReader(writer.ToArray()), false);
            Assert.Equal(7f, client.networkedCarHealth);

            writer = new NetworkWriter();
            // An initial serialize writes the value whatever the dirty bits are, which brings 42
            // back to the client.
            Assert.True(server.OnSerialize(writer, true));
            client.OnDeserialize(new NetworkReader(writer.ToArray()), true);
            Assert.Equal(42f, client.networkedCarHealth);
        }

        [Fact]
        public void DBZUtilsPlaysHerVoiceLinesOnlyWhenLoaded()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Both runs get the same input: with the flag it posts kill, damage and death sounds,
            // and without it the death still happens but none of those sounds is posted.
            string input = "enemy 3\nm1\nwait 0.2\nhurt 5\nhurt 1000\n";
            string Posted(uint id) => $"sound {id} posted";

            string output = RunExample(input, folder, "--dbz");
            Assert.Contains(Posted(Sounds.Play_Bulma_Kill), output);
            Assert.Contains(Posted(Sounds.Play_Bulma_DMG), output);
            Assert.Contains(Posted(Sounds.Play_Bulma_Death), output);

            output = RunExample(input, folder);
            Assert.Contains("death BulmaBody(Clone)", output);
            Assert.DoesNotContain(Posted(Sounds.Play_Bulma_Kill), output);
            Assert.DoesNotContain(Posted(Sounds.Play_Bulma_DMG), output);
            Assert.DoesNotContain(Posted(Sounds.Play_Bulma_Death), output);
        }
    }
}
