// Stand-in for the Unity engine's Animator (this machine has no Unity, and animates nothing): it knows the
// states of its controller's first layer, remembers the state played.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>An animator controller asset: the states of its first layer ("Base Layer").</summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<int> m_States = new List<int>();
        internal readonly string[] m_Names;

        /// <summary>The stand-in's own way to make a controller (Unity's editor builds them): its state names.</summary>
        public RuntimeAnimatorController(params string[] states)
        {
            m_Names = states;
            // A state answers to its own name and to its path in the layer.
            foreach (var state in states)
            {
                m_States.Add(Animator.StringToHash(state));
                m_States.Add(Animator.StringToHash("Base Layer." + state));
            }
        }
    }

    public sealed partial class Animator : Behaviour
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        public RuntimeAnimatorController runtimeAnimatorController;
        internal int m_State;

        /// <summary>The CRC-32 of the name's UTF-8 bytes, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return (int)~crc;
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (var n = 0u; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return layerIndex == 0 && runtimeAnimatorController != null && runtimeAnimatorController.m_States.Contains(stateID);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (!HasState(layer < 0 ? 0 : layer, stateNameHash))
            {
                Debug.LogWarning($"Animator.GotoState: State could not be found ({name})");
                return;
            }

            m_State = stateNameHash;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id)
        {
        }

        public void SetBool(int id, bool value)
        {
        }
    }
}
