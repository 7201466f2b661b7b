// Stand-in for the TextMeshPro package: texts that hold their string, colour and style, and an input
// field that holds what was typed.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public FontStyles fontStyle;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public string text = "";
    }
}
