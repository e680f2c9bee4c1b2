/*
 * Keeps a UI root's anchors matched to the device safe area. Awake and every Update compare
 * Screen.safeArea with the last applied rect, and on a change they convert the pixel rect into
 * normalized anchors.
 */
using UnityEngine;



namespace DRARITEC.SafeArea
{

public class SafeArea : MonoBehaviour
{
    [SerializeField]
    private RectTransform _uiRoot;

    Rect _lastSafeArea = new Rect(0, 0, 0, 0);


    public RectTransform UiRoot
    {
        get
        {
            return _uiRoot;
        }
    }

    public Rect GetSafeArea()
    {
        return _lastSafeArea;
    }



    public void Awake()
    {
        Update();
    }

    public void Update()
    {
        Rect safeArea = Screen.safeArea;

        if(safeArea != _lastSafeArea)
        {
            ApplySafeArea(safeArea);
        }
    }

    Rect RequestSafeArea()
    {
        float x = 0;
        float y = 0;
        float width = Screen.width;
        float height = Screen.height;

        return new Rect(x, y, width, height);
    }

    void ApplySafeArea(Rect area)
    {
        // Converts the pixel rect to 0..1 anchors. On a 1125x2436 screen, safe area (0, 102, 1125,
        // 2202) gives anchorMin (0, 0.042) and anchorMax (1, 0.946).
        Vector2 anchorMin = area.position;
        Vector2 anchorMax = area.position + area.size;
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;

        _uiRoot.anchorMin = anchorMin;
        _uiRoot.anchorMax = anchorMax;

        _lastSafeArea = area;
    }

}

}
