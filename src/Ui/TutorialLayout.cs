/*
 * Holds one public tutorial key string and has no behavior of its own.
 */
using UnityEngine;

namespace Ixmezo.Ui
{
    public class TutorialLayout : MonoBehaviour
    {
        public string _tutorialKey;
    }
}
