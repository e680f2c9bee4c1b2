/*
 * Scrolls an Image's material by writing _OffsetX and _OffsetY on every fixed step, and resets
 * both offsets to zero on enable and disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScroll : MonoBehaviour
{
    private Image rend;
    private float _timer;
    private Vector2 _uv_tile, _uv_tile2;
    [SerializeField] float _speedX = 0.1f,_speedY = 0.23f;

    private void Awake()
    {
        rend = GetComponent<Image>();

    }
    private void OnEnable()
    {
        rend.material.SetFloat("_OffsetX", 0);
        rend.material.SetFloat("_OffsetY", 0);
    }

    private void FixedUpdate()
    {
        // Advances by a constant 0.01 per FixedUpdate call, regardless of the fixed timestep.
        _timer += 0.01f;
        var amplitude = 1f;
        // Wraps into [0,1); e.g. a timer of 5 with a speed of 0.1 gives 0.5.
        float xScrollValue = _timer * _speedX % amplitude;
        float yScrollValue = _timer * _speedY % amplitude;
        float total = _timer % (amplitude * _uv_tile.y);

        rend.material.SetFloat("_OffsetX", xScrollValue);
        rend.material.SetFloat("_OffsetY", yScrollValue);
    }

    private void OnDisable()
    {
        rend.material.SetFloat("_OffsetX", 0);
        rend.material.SetFloat("_OffsetY", 0);
    }
}
