/*
 * Pairs a tutorial key with whether it is still locked; every new entry starts locked.
 */
using Newtonsoft.Json;

namespace Ixmezo
{
    public class TutorialData
    {
        public string _tutorialKey;
        public bool _isLocked = true;
    }
}
