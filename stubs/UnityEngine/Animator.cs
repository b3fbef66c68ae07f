// Stand-in for UnityEngine's Animator, RuntimeAnimatorController and AnimatorOverrideController (Unity engine;
// not rebuilt here): no animation is evaluated; the Animator holds what it is told (the state played on each
// layer, bools, ints, triggers, speed, controller) so that show and tests can read it back.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object { }

    public partial class AnimatorOverrideController : RuntimeAnimatorController { }

    public partial class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [NonSerialized] private Dictionary<int, int> _states;   // layer -> state hash last played
        [NonSerialized] private Dictionary<int, bool> _bools;
        [NonSerialized] private Dictionary<int, int> _ints;
        [NonSerialized] private HashSet<int> _triggers;         // set and not yet consumed (no state machine here consumes them)

        // A stable hash of the name (CRC-32 of its UTF-8 bytes).
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        // Layer -1 means the first layer that has the state; here that is layer 0.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            (_states ??= new Dictionary<int, int>())[layer < 0 ? 0 : layer] = stateNameHash;
        }

        public void SetBool(int id, bool value) => (_bools ??= new Dictionary<int, bool>())[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetInteger(string name, int value) => (_ints ??= new Dictionary<int, int>())[StringToHash(name)] = value;
        public void SetTrigger(string name) => (_triggers ??= new HashSet<int>()).Add(StringToHash(name));

        // Reading the state back (for show and tests).
        public bool GetBool(string name) => _bools != null && _bools.TryGetValue(StringToHash(name), out var v) && v;
        public int GetInteger(string name) => _ints != null && _ints.TryGetValue(StringToHash(name), out var v) ? v : 0;
        public bool IsTriggerSet(string name) => _triggers != null && _triggers.Contains(StringToHash(name));
        public int GetCurrentStateHash(int layer) => _states != null && _states.TryGetValue(layer, out var h) ? h : 0;
    }
}
