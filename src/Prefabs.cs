/*
 * Builds, once, every shared asset the survivor's states use: visual effects, a networked rocket
 * projectile and its ghost, a crosshair, a buff and the item definitions. Most are cloned from
 * base-game addressables and then adjusted. Each result is kept in a static field, so
 * CreatePrefabs must run before any state reads these fields, for example Prefabs.rpgProjectile or
 * Prefabs.capsuleExplosionEffect. Order inside CreatePrefabs matters: the capsule explosion is
 * cloned from the finished rocket explosion, and the rocket projectile takes its ghost and impact
 * effect from objects built just before it.
 */
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Bulma
{
    internal class Prefabs
    {
        internal static GameObject capsuleExplosionEffect;
        internal static GameObject rayEffect;
        internal static GameObject rayChargeEffect;
        
        internal static GameObject rpgProjectile;
        internal static GameObject rpgProjectileGhost;
        internal static GameObject rpgExplosionEffect;
        internal static GameObject rpgCrosshair;

        internal static GameObject carImpactSmall;

        internal static GameObject shenlongEffect;
        internal static GameObject statUpEffect;

		internal static GameObject laserTracer;

		internal static BuffDef car;
        internal static ItemDef boostDamage;
        internal static ItemDef boostAtkSpeed;
        internal static ItemDef boostHP;
        internal static ItemDef boostRegen;
        internal static ItemDef boostSpeed;
        internal static ItemDef boostCrit;

		/// <summary>
		/// WaitForCompletion blocks the calling thread until the addressable has loaded, so each
		/// call returns a ready asset. States also call this helper during play.
		/// </summary>
		internal static T Load<T>(string path) => Addressables.LoadAssetAsync<T>(path).WaitForCompletion();

		/// <summary>
		/// Holds only the seven visible items from the loop below. The six boost items are separate
		/// hidden definitions kept in their own fields.
		/// </summary>
		internal static List<ItemDef> dragonballs = new();

		internal static void CreatePrefabs()
        {
			// car
			car = Utils.NewBuffDef("TURBO", false, false, Assets.Load<Sprite>("carIcon"), Color.white);

			// Passing false as the last InstantiateClone argument leaves the clone unregistered
			// for networking. Only rpgProjectile below passes true, because it is spawned through
			// ProjectileManager.
			laserTracer = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Golem/TracerGolem.prefab"), "LaserTracer", false);
			// Shifts the first particle child 2 units along its local right axis.
			laserTracer.GetComponentInChildren<ParticleSystem>().transform.localPosition += Vector3.right * 2f;
			laserTracer.GetComponentInChildren<ParticleSystemRenderer>().material.SetTexture("_MainTex", Load<Texture2D>("RoR2/Base/Common/VFX/texFluffyCloud1Mask.png"));
			laserTracer.AddComponent<TracerRepos>();
			ContentAddition.AddEffect(laserTracer);

			// shenlong
			statUpEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Bear/BearProc.prefab"), "StatUpEffect", false);
			// The text is blanked and the localization controller is destroyed, so nothing on the
			// prefab can replace the empty text with a translated string.
			statUpEffect.GetComponentInChildren<TMPro.TextMeshPro>().text = "";
			// Requires the clone to have at least two children.
			statUpEffect.transform.GetChild(1).transform.localPosition = Vector3.up;
			Object.Destroy(statUpEffect.GetComponentInChildren<RoR2.UI.LanguageTextMeshController>());
			// The clone itself is kept in statUpEffect. For shenlongEffect, by contrast, the
			// GameObject of RegisterEffect's return value is stored.
			Utils.RegisterEffect(statUpEffect, -1f, "Play_Bulma_Shelong_Wish", true, true);

			var shenlongPrefab = Assets.Load<GameObject>("ShenlongSummonEffect");
			shenlongEffect = Utils.RegisterEffect(shenlongPrefab, 2f, "Play_Bulma_Shelong_Summon", true, true).gameObject;

			// laser prefab
			rayChargeEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Golem/ChargeGolem.prefab"), "BulmaLaserChargeEffect", false);
			// DestroyOnParticleEnd lets each spawned charge effect remove itself once its
			// particles finish.
			rayChargeEffect.AddComponent<DestroyOnParticleEnd>();
			// The true argument also gathers inactive renderers, and each one is switched on and
			// shrunk to 0.35.
			foreach (var particle in rayChargeEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
			{
				particle.gameObject.SetActive(true);
				particle.transform.localScale = Vector3.one * 0.35f;
				if (particle.name == "Glow")
				{
					// A new Material is made from the loaded one, so setting its texture does not
					// alter the shared base-game material.
					var mat = new Material(Load<Material>("RoR2/Base/Common/VFX/matArcaneCircleProvi.mat"));
					mat.SetTexture("_MainTex", Load<Texture2D>("RoR2/Base/ArtifactCompounds/texArtifactCompoundCircleMask.png"));
					particle.material = mat;
				}
			}

			// laser
			rayEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Titan/LaserTitan.prefab"), "BulmaLaserEffect", false);
			// Removing the ShakeEmitter keeps the cloned laser from shaking the camera.
			Object.Destroy(rayEffect.GetComponentInChildren<ShakeEmitter>());

			// Child scales multiply with this root scale. A particle set to 0.15 below ends up at
			// 0.15 × 0.0015 = 0.000225 in world terms, and the Flare ends up at 0.08 × 0.0015.
			rayEffect.transform.localScale = Vector3.one * 0.0015f;
			Light light = rayEffect.AddComponent<Light>();
			light.range = 50;
			light.color = new Color(0.847058f, 0.180392f, 0.180392f);
			// This call passes no true argument, so inactive renderers are left out and index 2
			// counts only active ones. At least three active renderers are needed.
			var renderers = rayEffect.GetComponentsInChildren<ParticleSystemRenderer>();
			renderers[2].enabled = false;

			foreach (var particle in rayEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
			{
				particle.transform.localScale = Vector3.one * 0.15f;
				if (particle.name == "Flare") particle.transform.localScale = Vector3.one * 0.08f;
			}

			// drgbll
			LanguageAPI.Add("BULMA_DRAGONBALL_ITEM_NAME", "DragonBall");
			LanguageAPI.Add("BULMA_DRAGONBALL_ITEM_DESCRIPTION", "One of seven mystical objects.");
			// 7 balls lt
			for (int i = 0; i < 7; i++) dragonballs.Add(Utils.NewDragonBall());
			// The six boost items use the same helper but set hidden, which keeps them off the
			// inventory display.
			boostDamage = Utils.NewDragonBall();
			boostDamage.hidden = true;
			boostAtkSpeed = Utils.NewDragonBall();
			boostAtkSpeed.hidden = true;
			boostHP = Utils.NewDragonBall();
			boostHP.hidden = true;
			boostRegen = Utils.NewDragonBall();
			boostRegen.hidden = true;
			boostSpeed = Utils.NewDragonBall();
			boostSpeed.hidden = true;
			boostCrit = Utils.NewDragonBall();
			boostCrit.hidden = true;

			// rpg
			rpgExplosionEffect = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/LemurianBruiser/OmniExplosionVFXLemurianBruiserFireballImpact.prefab"), "BulmaRPGExplosionEffect", false);
			// With the OmniEffect component gone, every particle system, inactive ones included,
			// is switched on and scaled up 12 times.
			Object.Destroy(rpgExplosionEffect.GetComponent<OmniEffect>());
			foreach (var particle in rpgExplosionEffect.GetComponentsInChildren<ParticleSystem>(true))
			{
				particle.gameObject.SetActive(true);
				particle.transform.localScale = Vector3.one * 12;
			}
			// applyScale makes a spawned instance follow EffectData.scale. CapsuleThrowState
			// passes 0.5 for the utility throw and 0.2 for the secondary.
			rpgExplosionEffect.GetComponent<EffectComponent>().applyScale = true;
			Utils.RegisterEffect(rpgExplosionEffect, -1, "Play_Bulma_RPG_Explosion", true, true);
			
			// Cloned after the edits above, so the capsule effect inherits the missing OmniEffect,
			// the ×12 particle scale and applyScale. Only its materials differ.
			capsuleExplosionEffect = PrefabAPI.InstantiateClone(rpgExplosionEffect, "CapsuleExplosionEffect", false);

			foreach (var renderer in capsuleExplosionEffect.GetComponentsInChildren<ParticleSystemRenderer>(true))
			{
				renderer.gameObject.SetActive(true);
				var name = renderer.name;
				// The first two checks match any renderer name that contains the text, while the
				// third needs an exact name. Renderers matching none of them keep their fire
				// materials.
				if (name.Contains("Hitspark"))
				{
					renderer.material = Load<Material>("RoR2/Base/Common/VFX/matOpaqueDustDirectional.mat");
				}
				else if (name.Contains("AreaIndicatorRing"))
				{
					renderer.material = Load<Material>("RoR2/Base/Common/VFX/matDustDirectional.mat");
				}
				else if (name == "Unscaled Flames")
				{
					renderer.material = Load<Material>("RoR2/Base/Common/VFX/matOpaqueDust.mat");
				}
			}

			Utils.RegisterEffect(capsuleExplosionEffect, -1, "Play_Bulma_Capsule_Activate", true, true);
			capsuleExplosionEffect.GetComponent<EffectComponent>().applyScale = true;

			// rpg projectile
			// vfx copy of base missile
			rpgProjectileGhost = PrefabAPI.InstantiateClone(Assets.Load<GameObject>("missile"), "BulmaRPGProjectileGhost", false);
			// The ghost controller lets the projectile below use this clone as its ghostPrefab.
			rpgProjectileGhost.AddComponent<RoR2.Projectile.ProjectileGhostController>();
			// The first child gets a scale component whose curve eases from 1 at time 0 to 2 at
			// time 1.
			Utils.AddScaleComponent(rpgProjectileGhost.transform.GetChild(0).gameObject, 0.2f, AnimationCurve.EaseInOut(0, 1, 1, 2));
			// lemurian classic
			rpgProjectile = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/LemurianBruiser/LemurianBigFireball.prefab"), "BulmaRPGProjectile", true);
			var controller = rpgProjectile.GetComponent<RoR2.Projectile.ProjectileController>();
			controller.startSound = "Play_Bulma_RPG_Missile";
			controller.ghostPrefab = rpgProjectileGhost;
			// Impacts spawn the ×12 explosion built above, and its sound comes with that effect's
			// registration.
			rpgProjectile.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().impactEffect = rpgExplosionEffect;
			rpgProjectile.GetComponent<SphereCollider>().radius = 0.5f;
			// Registration has to happen after all edits, so the registered prefab carries the new
			// sound, ghost, impact effect and 0.5 collider radius.
			ContentAddition.AddProjectile(rpgProjectile);

			// car impact
			carImpactSmall = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/Toolbot/ImpactToolbotDash.prefab"), "BulmaCarImpactEffectSmall", false);
			// Renderers are collected without the inactive-included flag, so only active ones are
			// halved in scale.
			foreach (var renderer in carImpactSmall.GetComponentsInChildren<ParticleSystemRenderer>())
			{
				renderer.transform.localScale = Vector3.one * 0.5f;
			}
			Utils.RegisterEffect(carImpactSmall, -1, "Play_MULT_shift_hit", true, true);

			// camera dot
			rpgCrosshair = PrefabAPI.InstantiateClone(Load<GameObject>("RoR2/Base/UI/StandardCrosshair.prefab"), "BulmaRPGCrosshair", false);
			// The crosshair root's RawImage is the centre dot. It gets a new texture and is scaled
			// to 0.8.
			var dot = rpgCrosshair.GetComponent<RawImage>();
			dot.texture = Load<Texture2D>("RoR2/Base/Captain/texCaptainCrosshairInner.png");
			dot.transform.localScale = Vector2.one * 0.8f;
			var images = rpgCrosshair.GetComponentsInChildren<Image>();
			var sprite = Load<Sprite>("RoR2/DLC1/Railgunner/texCrosshairRailgunSniperNib.png");
			// Every child Image gets the same sprite and a non-uniform 0.45 × 0.6 scale.
			foreach (var image in images)
			{
				image.sprite = sprite;
				image.transform.localScale = new Vector2(0.45f, 0.6f);
			}
			var con = rpgCrosshair.GetComponent<RoR2.UI.CrosshairController>();
			// Needs at least four spread entries. The first two sit 19 units right and left at
			// zero spread, and the last two sit 19 units up and down.
			con.spriteSpreadPositions[0].zeroPosition.x = 19;
			con.spriteSpreadPositions[1].zeroPosition.x = -19;
			con.spriteSpreadPositions[2].zeroPosition.y = 19;
			con.spriteSpreadPositions[3].zeroPosition.y = -19;
		}
    }
}
