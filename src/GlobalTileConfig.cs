using UnityEngine;

public struct GlobalTileConfig
{
    public int index;           // 고유번호
    public string key;          // key값
    public string hexIndex;     // hex 색상 인덱스값: 향후 추가될 수 있으므로 스트링으로..
    public string name;         // 블록이름, 지형(테마)1 등등

    public string hex;          // 직접 등록할 ex) #FA00FF
    /// <summary>
    /// Nothing keeps this in step with hex; default is transparent black.
    /// </summary>
    public Color color;        // 위의 값을 컬러로 바꿔서...
}
