using UnityEngine;

namespace Ixmezo
    {
    /// <summary>
    /// This has no behaviour yet.
    /// </summary>
    public class CustomSphere : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
        
        }
    }

}
