// Stand-in for TMPro.TMP_InputField (TextMeshPro): holds the text typed into it (a test sets it as a player would type).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] private string _text = "";

        public string text
        {
            get => _text;
            set => _text = value ?? "";
        }
    }
}
