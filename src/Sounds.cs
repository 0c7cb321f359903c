/*
 * Holds the numeric Wwise event IDs that the states post through AkSoundEngine.PostEvent. It also
 * holds small extension helpers that set materials, textures, tooltip text and colour values on
 * Unity and game objects. Several helpers return the object they changed so that calls can be
 * chained.
 */
using RoR2;
using UnityEngine;

namespace Bulma
{
    class Sounds
    {
        public Sounds() { }

        /// <summary>
        /// Each value is passed as is to AkSoundEngine.PostEvent, which takes a uint event ID; none
        /// is computed here.
        /// </summary>
        public static readonly uint Play_Bulma_RPG_Explosion = 921268721u;
        public static readonly uint Play_Bulma_Engine_Low_Loop = 1424924678u;
        public static readonly uint Play_Bulma_RPG_Fire = 1455541472u;
        public static readonly uint Play_Bulma_SMG_Fire = 2227380422u;
        public static readonly uint Play_Bulma_Engine_High_Loop = 2778724226u;
        public static readonly uint Play_Bulma_Horn_Loop = 3566119620u;
        public static readonly uint Play_Bulma_RPG_Missile = 3739869916u;
        public static readonly uint Play_Bulma_Car_Spawn = 4228705478u;
        public static readonly uint Play_Bulma_Laser_In = 27298253u;
        public static readonly uint Play_Bulma_Laser_Fire = 1279950532u;
        public static readonly uint Play_Bulma_Capsule_Activate = 2740712367u;
        public static readonly uint Play_Bulma_Capsule_Throw = 1314831676u;
        public static readonly uint Play_Bulma_Shelong_Wish = 1654321730u;
        public static readonly uint Play_Bulma_Shelong_Summon = 3984273486u;

        public static readonly uint Play_Bulma_ATK = 2196204530u;
        public static readonly uint Play_Bulma_BossKill = 2356835923u;
        public static readonly uint Play_Bulma_Death = 263090778u;
        public static readonly uint Play_Bulma_DMG = 2514140648u;
        public static readonly uint Play_Bulma_Encounter = 3791155435u;
        public static readonly uint Play_Bulma_HeavyDMG = 1057263599u;
        public static readonly uint Play_Bulma_Kill = 1468656756u;
        public static readonly uint Play_Bulma_Select = 2871082492u;
        public static readonly uint Play_Bulma_Skill = 407495611u;
    }
    internal static class Extensions
    {
        /// <summary>
        /// Reads the first three materials, applied to the mesh, trail and particle renderer in
        /// that order, so callers pass at least three.
        /// </summary>
        public static GameObject NewSyringe(this GameObject g, params Material[] m)
        {
            g.GetComponentsInChildren<MeshRenderer>(false)[0].material = m[0];
            g.GetComponent<TrailRenderer>().material = m[1];
            g.GetComponent<ParticleSystemRenderer>().material = m[2];
            return g;
        }

        public static Material SwapTexture(this Material m, Texture2D t)
        {
            m.mainTexture = t;
            return m;
        }

        public static GameObject SwapMaterials(this GameObject g, Material[] m)
        {
            var r = g.GetComponentsInChildren<Renderer>();
            // Pairs renderer i with material i in GetComponentsInChildren order; a null entry
            // leaves that renderer's material unchanged.
            for (int i = 0; i < r.Length; i++)
            {
                if (m[i])
                    r[i].material = m[i];
            }
            return g;
        }

        // For utility function to clean up code
        public static float Mult(this float f, float mult=100f)
        {
            // Multiplies by 100 unless told otherwise, e.g. 0.25f.Mult() gives 25.
            return f*mult;
        }

        public static Color ToRGB255(this Color c, string title, string body)
        {
            // Scales 0–255 channel values to 0–1, e.g. (255, 128, 0) becomes (1, about 0.502, 0).
            // This constructor sets alpha to 1, whatever the input alpha was.
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f);
        }

        public static void SetStrings(this RoR2.UI.TooltipProvider t, string title, string body)
        {
            // Sets both override fields in one call.
            t.overrideTitleText = title;
            t.overrideBodyText = body;
        }
    }
}
