/*
 * Checks once whether the plugin with the given ID is loaded and, when asked, registers this
 * survivor with it: voice events, a skin flag, a scene-prop position keyed by the model object,
 * and a VOHandler on the character prefab.
 */
using BepInEx.Bootstrap;
using DBZUtils;
using UnityEngine;

namespace Bulma
{
    public static class ModCompat
    {
		static bool? utilsEnabled;
		/// <summary>
		/// The ??= runs the Chainloader lookup only on the first read, and later reads return the
		/// cached result.
		/// </summary>
		public static bool DBZUtilsEnabled => utilsEnabled ??= Chainloader.PluginInfos.ContainsKey("com.Garterio.DBZUtils");

		public static void AddDBZUtilsSupport()
		{
			// dbz utils
			var bulmaDef = ScriptableObject.CreateInstance<DBZSurvivorDef>();
			bulmaDef.attackVO = Sounds.Play_Bulma_ATK;
			bulmaDef.bossEncounterVO = Sounds.Play_Bulma_Encounter;
			bulmaDef.bossKillVO = Sounds.Play_Bulma_BossKill;
			bulmaDef.heavyHitVO = Sounds.Play_Bulma_HeavyDMG;
			bulmaDef.killVO = Sounds.Play_Bulma_Kill;
			bulmaDef.lightHitVO = Sounds.Play_Bulma_DMG;
			bulmaDef.skillVO = Sounds.Play_Bulma_Skill;
			bulmaDef.deathVO = Sounds.Play_Bulma_Death;
			bulmaDef.hasSkins = true;
			DBZSurvivorCatalog.AddDBZSurvivorDef("BULMA_NAME", bulmaDef);
			// MainPlugin.characterPrefab must already exist and carry a ModelLocator with a model
			// transform; its model GameObject becomes the key of the position entry.
			DBZSurvivors.survivorSceneProps.Add(MainPlugin.characterPrefab.GetComponent<RoR2.ModelLocator>().modelTransform.gameObject,
				new DBZSurvivors.TransformMemory
				{
					position = new Vector3(0.1f, 1.157f, 11.45f)
				}
			);

			MainPlugin.characterPrefab.AddComponent<VOHandler>();
	    }
    }
}
