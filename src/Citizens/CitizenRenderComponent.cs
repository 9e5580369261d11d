/*
 * Holds a citizen model's animator, highlight and optional pin. On Start it hides the highlight
 * and the pin; when a pin exists, it also points the pin's LookAtConstraint at the main camera,
 * with the parent transform as up. The public methods toggle the highlight and the pin after that.
 */
using UnityEngine;
using UnityEngine.Animations;

namespace Ixmezo.Citizens
{
    public class CitizenRenderComponent : MonoBehaviour
    {
        public Animator  _characterAnimator;
        public Transform _characterHighlight;
        public Transform _characterPin;

        private void Start()
        {
            _characterHighlight.gameObject.SetActive(false);

            if (_characterPin != null)
            {
                _characterPin.gameObject.SetActive(false);

                LookAtConstraint lookAtConstraint = _characterPin.GetComponent<LookAtConstraint>();
                lookAtConstraint.useUpObject    = true;
                // The parent is the render node that CitizenComponent instantiates this model
                // under.
                lookAtConstraint.worldUpObject  = gameObject.transform.parent;

                lookAtConstraint.AddSource(new ConstraintSource()
                {
                    sourceTransform = Camera.main.transform,
                    weight          = 1.0f,
                });

                lookAtConstraint.constraintActive = true;
            }
        }

        public void ShowHighlight()
        {
            _characterHighlight.gameObject.SetActive(true);
        }

        public void HideHighlight()
        {
            _characterHighlight.gameObject.SetActive(false);
        }

        public void SetPinDisplayStatus(bool doesShowPin)
        {
            // Models without a pin ignore the call.
            if (_characterPin != null)
            {
                _characterPin.gameObject.SetActive(doesShowPin);
            }
        }
    }
}
