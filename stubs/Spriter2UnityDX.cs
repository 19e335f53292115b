// Stand-in for the Spriter2UnityDX package's EntityRenderer, which draws an animated Spriter
// character in the given Color. Nothing is drawn here: it keeps the colour.
using UnityEngine;

namespace Spriter2UnityDX
{
    public class EntityRenderer : MonoBehaviour
    {
        public Color Color { get; set; } = new Color(1, 1, 1, 1);
    }
}
