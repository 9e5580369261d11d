/*
 * Sets how much of one image is filled, from a progress value expected between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class ProgressBarLayout : MonoBehaviour
    {
        [SerializeField]
        Image _fillableImages;

        public void SetProgress(float progress)
        {
            _fillableImages.fillAmount = progress;
        }
    }
}
