/*
 * Holds per-body state for the character: whether it is driving, whether skills may run, the car's
 * remaining health synced from server to clients, and a two-second timer that clears removeBalls.
 * Writes to car health go through NetworknetworkedCarHealth, which marks dirty bit 1. OnSerialize
 * then sends the value, and OnDeserialize reads it back in the same layout.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Bulma
{
    class BulmaBehaviour : NetworkBehaviour
    {
        public bool driving;
        [SyncVar]
        public float networkedCarHealth;

        public float downVelocity = 15f;
        public bool canExecute = true;

        public bool removeBalls;
        public float stopwatch;
        private void FixedUpdate()
        {
            // While removeBalls is set, stopwatch adds up fixed timesteps and clears the flag once
            // it reaches 2 seconds; stopwatch itself is not reset here.
            if (removeBalls)
            {
                stopwatch += Time.fixedDeltaTime;
                if (stopwatch >= 2)
                    removeBalls = false;
            }

        }
        #region boilerplate
        private void UNetVersion()
        {

        }

        public float NetworknetworkedCarHealth
        {
            get
            {
                return networkedCarHealth;
            }
            [param: In]
            set
            {
                // SetSyncVar marks dirty bit 1 so the next serialize sends the value; assigning
                // the field directly does not mark it.
                base.SetSyncVar(value, ref networkedCarHealth, 1u);
            }
        }

        /// <summary>
        /// A full write sends only the float. A delta write sends the packed dirty mask, then the
        /// float if bit 1 is set, and returns true only in that case.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            if (forceAll)
            {
                writer.Write(networkedCarHealth);
                return true;
            }
            bool flag = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!flag)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    flag = true;
                }
                writer.Write(networkedCarHealth);
            }
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (initialState)
            {
                networkedCarHealth = reader.ReadSingle();
                return;
            }
            // The delta layout is a packed mask first, then the float only when bit 1 is set,
            // matching OnSerialize.
            int num = (int)reader.ReadPackedUInt32();
            if ((num & 1) != 0)
            {
                networkedCarHealth = reader.ReadSingle();
            }
        }
        #endregion
    }
}
