/*
 * Shows the player's character skin and draws its name above it with IMGUI. Start scales the font
 * to the screen. Each OnGUI projects namePos to screen space, and MakeStroke draws the name four
 * times, shifted up, down, left and right, in the outline colour. It then draws the name once on
 * top in the player's colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnowballPeople : MonoBehaviour
{
    public CanvasScaler canvasScaler;
    public GamePlayer gamePlayer;
    public uint skinId;

    public GameObject[] skinList;

    public Transform namePos;

    public Font font;
    public int fontSize;

    public Color colorMe;
    public Color colorOther;
    public Color coloroutLine;
    public float outLineSize;

    public Animator animator;

    void Start()
    {
        skinList[skinId].gameObject.SetActive(true);
        // For example, a font size of 24 against a 1080 reference on a 720-high screen becomes 16.
        fontSize = (int)(fontSize * Screen.height / canvasScaler.referenceResolution.y);
    }

    public void SetSkin(uint skin)
    {
        // The current skin is hidden before the new index is shown; skin must be a valid skinList
        // index.
        skinList[skinId].gameObject.SetActive(false);
        skinId = skin;
        skinList[skinId].gameObject.SetActive(true);
    }

    void OnGUI()
    {
        if (RoomMgr.Instance.IsGameing == false)
        {
            return;
        }

        Vector2 pos = Camera.main.WorldToScreenPoint(namePos.position);
        // WorldToScreenPoint counts y from the bottom while GUI counts from the top, hence the
        // flip.
        pos = new Vector2(pos.x, Screen.height - pos.y);

        Vector2 size = GUI.skin.label.CalcSize(new GUIContent(gamePlayer.roleName));
        if (gamePlayer.isME)
        {
            GUI.color = Color.green;
        }
        else
        {
            GUI.color = Color.red;
        }
        GUI.color = Color.yellow;

        // Centres the label on the anchor horizontally, with its bottom edge at the anchor.
        Rect rect = new Rect(pos.x - size.x / 2, pos.y - size.y, size.x, size.y);

        MakeStroke(rect);
    }

    void MakeStroke(Rect position)
    {
        string content = gamePlayer.roleName;
        GUI.skin.label.font = font;
        GUI.skin.label.fontSize = fontSize;

        position.y -= outLineSize;
        GUI.color = coloroutLine;
        GUI.Label(position, content);
        position.y += outLineSize * 2;
        GUI.Label(position, content);

        position.y -= outLineSize;

        position.x -= outLineSize;
        GUI.Label(position, content);
        position.x += outLineSize * 2;
        GUI.Label(position, content);
        position.x -= outLineSize;

        if (gamePlayer.isME)
        {
            GUI.color = colorMe;
        }
        else
        {
            GUI.color = colorOther;
        }

        GUI.Label(position, content);
    }
}
