/*
 * Scrolls two offset properties of this mesh's material, each wrapping within one unit as a timer
 * advances by a tenth of Speed per second.
 */
using UnityEngine;


public class UVScrollElectricFloor : MonoBehaviour
{
    [Range(0, 10)]
    [SerializeField]
    float             _Speed        = 2.5f;
    [SerializeField]
    float             _OffsetXSpeed = 0.5f;
    [SerializeField]
    float             _OffsetYSpeed = 0.3f;
    Material          _UVMaterial;
    float             _Timer;



    void Start()
    {
        _UVMaterial = GetComponent<MeshRenderer>().material;
    }
    
    void Update()
    {
        // Timer 3 with X speed 0.5 gives 1.5 % 1 = 0.5.
        _UVMaterial.SetFloat("_Offset_uv_X", _OffsetXSpeed * _Timer % 1);
        _UVMaterial.SetFloat("_Offset_uv_Y", _OffsetYSpeed * _Timer % 1);
        _Timer += 0.1f * Time.deltaTime * _Speed;
    }
}
