// Stand-in for TMPro.TextMeshProUGUI: TextMesh Pro text in a UI canvas; it holds its text and draws nothing.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
