/*
 * Serializable snapshot of a camera pose: local position and rotation, local placements of a
 * distance node and a surface node, and an x rotation value.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

namespace Ixmezo
{
  [System.Serializable]
  public class CameraSettings
  {
    public Vector3 _localPosition;
    public Quaternion _localRotation;
    public Vector3 _distanceNodeLocalPosition;
    public Vector3 _surfaceNodeLocalPosition;
    public Quaternion _surfaceNodeLocalRotation;
    public float _xRotationComponent;
  }
}
