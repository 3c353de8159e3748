using UnityEngine;

public class codeHolder : MonoBehaviour
{
    //This class isnt being used
    void CodeHolder()
    {
    }
}
