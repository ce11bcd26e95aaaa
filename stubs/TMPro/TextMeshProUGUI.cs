// Stand-in for TextMesh Pro's UI text component (TMPro.TextMeshProUGUI): a UI graphic that holds its text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic
    {
        [UnityEngine.SerializeField] private string m_text = "";

        public string text { get { return m_text; } set { m_text = value; } }
    }
}
