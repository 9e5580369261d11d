// Stand-in for TMPro (TextMeshPro): a text component holding the text and colour set on it; nothing is rendered.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";

        public string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public void SetText(string sourceText) => text = sourceText;

        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();
    }
}
