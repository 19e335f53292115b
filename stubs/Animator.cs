// Stand-in for Unity's Animator: runs an animator controller read from a plain text file, in which
// each line is a state ("state NAME [TAG]"; the first is the default) or a transition
// ("FROM TO trigger NAME", "FROM TO bool NAME" or "FROM TO after SECONDS"; FROM may be "any").
// Transitions are checked in file order, any-state ones first, once a frame after Update.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public int tagHash;
    }

    public class Animator : Component
    {
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        readonly List<string[]> transitions = new List<string[]>();
        readonly HashSet<int> triggers = new HashSet<int>();
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        float stateTime;

        /// <summary>The current state's name (not in Unity: for the example and the tests).</summary>
        public string stateName { get; private set; }

        /// <summary>Reads the controller file (not in Unity, where the inspector assigns it).</summary>
        public void Load(string path)
        {
            foreach (string[] words in File.ReadAllLines(path).Select(l => l.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0 && w[0] != "#"))
            {
                if (words[0] == "state")
                {
                    tags[words[1]] = words.Length > 2 ? words[2] : "";
                    stateName ??= words[1];
                }
                else
                    transitions.Add(words);
            }
        }

        public static int StringToHash(string name)
        {
            // FNV-1a: the same number for the same name, every run.
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { shortNameHash = StringToHash(stateName), tagHash = StringToHash(tags[stateName]) };
        }

        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(int id) => triggers.Remove(id);
        public void SetBool(string name, bool value) => parameters[name] = value ? 1 : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;

        internal void Advance(float deltaTime)
        {
            stateTime += deltaTime;
            foreach (string[] t in transitions.Where(t => t[0] == "any").Concat(transitions.Where(t => t[0] == stateName)))
            {
                bool holds = t[2] switch
                {
                    "trigger" => triggers.Remove(StringToHash(t[3])),
                    "bool" => parameters.GetValueOrDefault(t[3]) != 0,
                    "after" => stateTime >= float.Parse(t[3], CultureInfo.InvariantCulture),
                    _ => throw new InvalidDataException("Unknown condition: " + string.Join(" ", t)),
                };
                if (holds)
                {
                    stateName = t[1];
                    stateTime = 0;
                    return;
                }
            }
        }
    }
}
