// Stand-in for the ca.melvario analytics plug-in's component, which the game only looks for (to keep
// it alive across a restart, StartSceneManager). The game makes no call on it; it sends nothing.
using UnityEngine;

namespace ca.melvario.analytics
{
    public class Analytics_TALDAVIO : MonoBehaviour
    {
    }
}
