/*
 * Uses the Slider on the same object as a progress bar and tints a serialized list of images with
 * one colour.
 */
namespace Ixmezo.Ui
{
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;

  public class SliderProgressBarLayout : MonoBehaviour
  {
    [SerializeField] private List<Image> _colorableImages;

    private Slider _progressSlider;

    void Awake()
    {
      _progressSlider = GetComponent<Slider>();
    }

    public void SetColor(Color color)
    {
      foreach (var image in _colorableImages)
      {
        image.color = color;
      }
    }

    public void SetProgress(float progress)
    {
      // Slider clamps the value to its own minimum and maximum.
      _progressSlider.value = progress;
    }
  }
}
