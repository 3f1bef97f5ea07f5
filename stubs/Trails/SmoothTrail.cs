// Stands in for the PigeonCoopToolkit trail effect's SmoothTrail component; it draws nothing.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class SmoothTrail : MonoBehaviour
    {
        public bool Emit = true;
    }
}
