// Stand-in for Unity's old networking layer (UnityEngine.Networking): the server flag, sync vars
// and a real writer/reader byte buffer.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>
        /// A plain field that starts true; in Unity it is read-only and true only once a server is
        /// started.
        /// </summary>
        public static bool active = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    public class NetworkIdentity : Behaviour
    {
        public bool localPlayerAuthority;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public uint syncVarDirtyBits { get; private set; }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            syncVarDirtyBits |= dirtyBit;
            fieldValue = value;
        }

        public void ClearAllDirtyBits() => syncVarDirtyBits = 0u;

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();

        public void Write(float value) => stream.Write(BitConverter.GetBytes(value), 0, 4);

        /// <summary>Seven bits a byte, low bits first; the high bit says another byte follows.</summary>
        public void WritePackedUInt32(uint value)
        {
            do
            {
                byte b = (byte)(value & 0x7f);
                value >>= 7;
                stream.WriteByte(value != 0 ? (byte)(b | 0x80) : b);
            } while (value != 0);
        }

        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int position;

        public NetworkReader(byte[] buffer) { this.buffer = buffer; }

        public float ReadSingle()
        {
            float value = BitConverter.ToSingle(buffer, position);
            position += 4;
            return value;
        }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = buffer[position++];
                value |= (uint)(b & 0x7f) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }
    }
}
