/*
 * Shows or hides the goods on a transporter model. ShowCartContent turns on every cart object and
 * the resource box and gives every sprite renderer the resource's sprite; HideCartContent turns
 * the cart objects and the box off again. InitialiseDependencies must run first: it stores the
 * resource manager used for sprites and makes the box's LookAtConstraint face the main camera,
 * with the parent transform as up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using Ixmezo.Types;
using Ixmezo.Managers;

namespace Ixmezo.Citizens
{
    public class TransporterRenderComponent : MonoBehaviour
    {
        public List<GameObject> _cartContents;
        public GameObject _transportedResourceBox;
        public List<SpriteRenderer> _spriteRenderers;

        ResourceManager _resourceManager;

        public void InitialiseDependencies(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;

            LookAtConstraint lookAtConstraint = _transportedResourceBox.GetComponent<LookAtConstraint>();
            lookAtConstraint.useUpObject    = true;
            lookAtConstraint.worldUpObject  = gameObject.transform.parent;

            lookAtConstraint.AddSource(new ConstraintSource()
            {
                sourceTransform = Camera.main.transform,
                weight          = 1.0f,
            });

            lookAtConstraint.constraintActive = true;
        }

        public void ShowCartContent(ResourceType resourceType)
        {
            foreach(var cartContent in _cartContents)
            {
                cartContent.SetActive(true);
            }

            _transportedResourceBox.SetActive(true);

            // The sprite is looked up on every call, and the same one is applied to all listed
            // renderers.
            Sprite resourceSprite = _resourceManager.GetResourceSprite(resourceType);

            foreach (var spriteRenderer in _spriteRenderers)
            {
                spriteRenderer.sprite = resourceSprite;
            }
        }

        public void HideCartContent()
        {
            foreach(var cartContent in _cartContents)
            {
                cartContent.SetActive(false);
            }

            _transportedResourceBox.SetActive(false);
        }
    }
}
