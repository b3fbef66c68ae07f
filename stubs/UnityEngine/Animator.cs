// Stand-in for UnityEngine's Animator, RuntimeAnimatorController and AnimatorOverrideController (Unity engine;
// not rebuilt here): no animation is evaluated, so the states, bools, ints and triggers it is given go nowhere;
// it keeps its controller and its speed.
using System.Text;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object { }

    public partial class AnimatorOverrideController : RuntimeAnimatorController { }

    public partial class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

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

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public void SetBool(int id, bool value) { }
        public void SetBool(string name, bool value) { }
        public void SetInteger(string name, int value) { }
        public void SetTrigger(string name) { }
    }
}
