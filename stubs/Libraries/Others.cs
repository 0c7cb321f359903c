// Stand-in for the smaller outside pieces: Wwise (AkSoundEngine), the kinematic character
// controller, and the namespaces that the plug-in imports without using anything from them.
using System.Collections.Generic;
using StandIn;
using UnityEngine;

public static class AkSoundEngine
{
    static uint lastPlayingId;
    /// <summary>Playing ids that have been posted and not stopped.</summary>
    static readonly HashSet<uint> playing = new HashSet<uint>();

    public static uint PostEvent(uint eventId, GameObject gameObject) => Post(eventId.ToString());

    public static uint PostEvent(string eventName, GameObject gameObject) => Post(eventName);

    static uint Post(string eventName)
    {
        uint id = ++lastPlayingId;
        playing.Add(id);
        Log.Write($"sound {eventName} posted (#{id})");
        return id;
    }

    public static void StopPlayingID(uint playingId)
    {
        if (playing.Remove(playingId)) Log.Write($"sound #{playingId} stopped");
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public MonoBehaviour CharacterController;
    }
}

namespace HG
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public static class ArrayUtils { }
}

namespace Rewired
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public class Player { }
}

namespace RewiredConsts
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public static class Action { }
}

namespace Rewired.ComponentControls.Effects
{
    public class RotateAroundAxis : MonoBehaviour
    {
        public enum Speed { Slow, Fast }
        public enum RotationAxis { X, Y, Z }
        public Speed speed;
        public float fastRotationSpeed;
        public RotationAxis rotateAroundAxis;
    }
}

namespace RoR2.ExpansionManagement
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public class ExpansionDef : ScriptableObject { }
}

namespace EntityStates.Croco
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public class BaseLeap : BaseState { }
}

namespace EntityStates.GravekeeperBoss
{
    public class FireHook : BaseState
    {
        public static GameObject muzzleflashEffectPrefab;
    }
}
