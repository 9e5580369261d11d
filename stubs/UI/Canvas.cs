// Stand-in for UnityEngine.Canvas and UnityEngine.CanvasGroup (Unity's UI module): they keep the values set on them; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        [SerializeField] private float _scaleFactor = 1f;

        public float scaleFactor
        {
            get => _scaleFactor;
            set => _scaleFactor = value;
        }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool blocksRaycasts
        {
            get => _blocksRaycasts;
            set => _blocksRaycasts = value;
        }
    }
}
